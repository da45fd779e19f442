/*
 * Carries a unit's model, serial number and type, plus an optional account and user. It converts
 * them to and from a query-style string with positional keys un1 to un3, a1 to a9 and us1 to us4.
 * Encoding includes the account and user only when both are set, and decoding rebuilds them only
 * when a1 is present. Both conversion methods finish synchronously even though they are async.
 */
using Newtonsoft.Json;
using Valrator.Libraries.Model;
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Web;

namespace Valrator.Libraries.WebApi.CloudApi
{
	[JsonObject]
	public class SetupRegistrationDto : ICloneable
	{
		[JsonProperty("unitModelName")]
		[JsonRequired]
		public string UnitModelName { get; set; }

		[JsonProperty("unitSerialNumber")]
		[JsonRequired]
		public string UnitSerialNumber { get; set; }

		[JsonProperty("unitType")]
		[JsonRequired]
		public UnitType UnitType { get; set; }

		[JsonProperty("registrationAccount")]
		public Account RegistrationAccount { get; set; }

		[JsonProperty("registrationUser")]
		public User RegistrationUser { get; set; }

		
		/// <summary>
		/// The clone shares the same Account and User objects with the original.
		/// </summary>
		public SetupRegistrationDto Clone()
		{
			return new SetupRegistrationDto
			{
				UnitModelName = this.UnitModelName,
				UnitSerialNumber = this.UnitSerialNumber,
				RegistrationAccount = this.RegistrationAccount,
				RegistrationUser = this.RegistrationUser
			};
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public async Task<string> EncodeToParameterStringAsync()
		{
			await Task.CompletedTask;
			// un3 holds the enum's numeric value, which decoding reads back with int.Parse. For a
			// unit alone this gives, before encoding, un1=M1&un2=S9&un3=2.
			var unitParameters = $"un1={this.UnitModelName}&un2={this.UnitSerialNumber}&un3={(int)this.UnitType}";
			if (this.RegistrationAccount != null && this.RegistrationUser != null)
			{
				// a2 holds the account type's name, which decoding reads back with Enum.Parse. The
				// account phone falls back to the user's phone when it is null.
				var accountParameters = $"a1={this.RegistrationAccount.Name}&a2={this.RegistrationAccount.Type}&a3={this.RegistrationAccount.Address}&a4={this.RegistrationAccount.Address2}&a5={this.RegistrationAccount.City}&a6={this.RegistrationAccount.StateProvince}&a7={this.RegistrationAccount.ZipPostalCode}&a8={this.RegistrationAccount.CountryRegion}&a9={this.RegistrationAccount.Phone ?? this.RegistrationUser.Phone}";
				var userParameters = "us1=" + this.RegistrationUser.FirstName + "&us2=" + this.RegistrationUser.LastName + "&us3=" + this.RegistrationUser.Email + "&us4=" + this.RegistrationUser.Phone;
				// The whole joined string, separators included, is URL-encoded in one call, so &
				// and = are percent-encoded too.
				return HttpUtility.UrlEncode($"{unitParameters}&{accountParameters}&{userParameters}");
			}

			return HttpUtility.UrlEncode($"{unitParameters}");
		}

		public static async Task<SetupRegistrationDto> DecodeFromParameterStringAsync(string parameterString)
		{
			await Task.CompletedTask;
			// ParseQueryString splits on & and =, decodes each name and value, and Get returns
			// null for a missing key. int.Parse throws if un3 is missing or not a number, and
			// Enum.Parse throws if a2 is missing or not a valid value.
			NameValueCollection qscoll = HttpUtility.ParseQueryString(parameterString);
			var bundle = new SetupRegistrationDto
			{
				UnitModelName = qscoll.Get("un1"),
				UnitSerialNumber = qscoll.Get("un2"),
				UnitType = (UnitType)int.Parse(qscoll.Get("un3")),
			};

			// The user is built only together with the account, so a string with us keys but no a1
			// yields no user.
			if (qscoll.Get("a1") != null)
			{
				bundle.RegistrationAccount = new Account
				{
					Name = qscoll.Get("a1"),
					Type = (AccountType)Enum.Parse(typeof(AccountType), qscoll.Get("a2")),
					Address = qscoll.Get("a3"),
					Address2 = qscoll.Get("a4"),
					City = qscoll.Get("a5"),
					StateProvince = qscoll.Get("a6"),
					ZipPostalCode = qscoll.Get("a7"),
					CountryRegion = qscoll.Get("a8"),
					Phone = qscoll.Get("a9"),
				};

				bundle.RegistrationUser = new User
				{
					FirstName = qscoll.Get("us1"),
					LastName = qscoll.Get("us2"),
					Email = qscoll.Get("us3"),
					Phone = qscoll.Get("us4"),
				};
			}

			return bundle;
		}
	}
}
