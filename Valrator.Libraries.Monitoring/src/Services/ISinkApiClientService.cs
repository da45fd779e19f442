namespace Valrator.Libraries.Monitoring.Services
{
	/// <summary>
	/// Calls the sink API as this unit (unit key and model name, or the Dell service tag).
	/// </summary>
	public interface ISinkApiClientService : IApiClientServiceBase
	{
	}
}
