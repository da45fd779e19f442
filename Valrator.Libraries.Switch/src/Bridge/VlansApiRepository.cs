/*
 * Reads and writes the switch VLAN configuration as the JSON object named "vlans" through the
 * inherited GetJsonObject and SetJsonObject helpers, logging errors before rethrowing them.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Switch.Model;
using System;
using System.Threading.Tasks;


namespace Valrator.Libraries.Switch.Bridge
{
	public class VlansApiRepository : ApiRepository
	{
		static readonly Logger log = Logger.GetCurrentClassLogger();

		#region Constructors

		public VlansApiRepository()
			: base()
		{ }

		public VlansApiRepository(SwitchBridgeClient client)
			: base(client)
		{ }

		#endregion Constructors

		#region API

		public Task<Vlans> GetVlans()
		{
			// Because the task is returned without awaiting, this catch sees only exceptions
			// thrown before the task exists; a fault inside the returned task reaches the caller
			// unlogged.
			try
			{
				return GetJsonObject<Vlans>("vlans");
			}
			catch (Exception ex)
			{
				log.Log(LogLevel.Error, ex, "Unable to get the switch VLAN configuration.");
				throw;
			}
		}

		public Task SetVlans(Vlans vlans)
		{
			try
			{
				return SetJsonObject<Vlans>("vlans", vlans);
			}
			catch (Exception ex)
			{
				log.Log(LogLevel.Error, ex, "Unable to set the switch VLAN configuration.");
				throw;
			}
		}

		#endregion API
	}
}
