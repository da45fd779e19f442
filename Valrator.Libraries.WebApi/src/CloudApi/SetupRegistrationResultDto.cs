/*
 * Reports the outcome of a setup registration: the unit, the account it was registered to, unit
 * fields under the all-lowercase key unitfields, an activation code, a success flag and error
 * messages.
 */
using Newtonsoft.Json;
using Valrator.Libraries.Model;
using System;
using System.Collections.Generic;

namespace Valrator.Libraries.WebApi.CloudApi
{
	public class SetupRegistrationResultDto : ICloneable
	{
		[JsonProperty("unitModelName")]
		public string UnitModelName { get; set; }

		[JsonProperty("unitSerialNumber")]
		public string UnitSerialNumber { get; set; }

		[JsonProperty("registeredAccount")]
		public Account RegisteredAccount { get; set; }

		[JsonProperty("unitfields")]
		public UnitFields UnitFields { get; set; }


		[JsonProperty("activationCode")]
		public string ActivationCode { get; set; }
		
		[JsonProperty("success")]
		public bool Success { get; set; }

		/// <summary>
		/// Starts as an empty list so errors can be added without a null check. A JSON null for
		/// errors still replaces it with null.
		/// </summary>
		[JsonProperty("errors")]
		public List<string> Errors { get; set; } = new List<string>();
		

		public SetupRegistrationResultDto Clone()
		{
			// The clone shares the original's Account object and Errors list.
			return new SetupRegistrationResultDto
			{
				RegisteredAccount = this.RegisteredAccount,
				ActivationCode = this.ActivationCode,
				Success = this.Success,
				Errors = this.Errors
			};
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
	}
}
