/*
 * Extends AuditLog with display fields for its account, user and unit. The constructor copies the
 * log's own fields and reads the rest from auditLog.User, auditLog.Unit and a separate Account,
 * any of which may be null. Clone copies all stored values and clones User and Unit.
 */
#region Using Directives

using Newtonsoft.Json;
using Valrator.Libraries.Model;
using System;

#endregion

namespace Valrator.Libraries.WebApi.CloudApi
{
	[JsonObject]
	public class AuditLogDto : AuditLog
	{
		[JsonProperty("accountName")]
		public string AccountName { get; set; }

		[JsonProperty("accountStatus")]
		public AccountStatus? AccountStatus { get; set; }

		[JsonProperty("accountFaviconUrl")]
		public string AccountFaviconUrl { get; set; }

		[JsonProperty("userEmail")]
		public string UserEmail { get; set; }

		[JsonProperty("userName")]
		public string UserName { get; set; }

		[JsonProperty("userAvatarUrl")]
		public string UserAvatarUrl { get; set; }

		[JsonProperty("unitKey")]
		public string UnitKey { get; set; }

		[JsonProperty("unitName")]
		public string UnitName { get; set; }

		[JsonProperty("unitModelName")]
		public string UnitModelName { get; set; }

		[JsonProperty("unitSerialNumber")]
		public string UnitSerialNumber { get; set; }

		[JsonProperty("unitLocationName")]
		public string UnitLocationName { get; set; }

		public AuditLogDto()
		{
		}

		/// <summary>
		/// Only auditLog is required; a null account leaves the three account fields null.
		/// </summary>
		public AuditLogDto(AuditLog auditLog, Account account)
		{
			if (auditLog == null)
				throw new ArgumentNullException(nameof(auditLog));

			// User and Unit are not copied onto the DTO, only the fields derived from them, so a
			// DTO built here has both set to null.
			AuditLogId = auditLog.AuditLogId;
			AccountId = auditLog.AccountId;
			UserId = auditLog.UserId;
			UnitId = auditLog.UnitId;
			Message = auditLog.Message;
			Timestamp = auditLog.Timestamp;
			AccountName = account?.Name;
			AccountStatus = account?.Status;
			AccountFaviconUrl = !string.IsNullOrEmpty(account?.FaviconToken)
				? $"/api/images/{account.FaviconToken}"
				: null;
			UserEmail = auditLog.User?.Email;
			// Joins first and last name with one space, and a null part writes nothing, so
			// FirstName "First" with LastName null gives "First "; only a null User gives null.
			UserName = auditLog.User is null ? null : $"{auditLog.User.FirstName} {auditLog.User.LastName}";
			UserAvatarUrl = !string.IsNullOrEmpty(auditLog.User?.AvatarToken)
				? $"/api/images/{auditLog.User.AvatarToken}"
				: null;
			// Each unit field is null when Unit is null, and UnitLocationName is also null when
			// the unit has no Location.
			UnitKey = auditLog.Unit?.UnitKey;
			UnitName = auditLog.Unit?.Name;
			UnitModelName = auditLog.Unit?.ModelName;
			UnitSerialNumber = auditLog.Unit?.SerialNumber;
			UnitLocationName = auditLog.Unit?.Location?.Name;
		}

		public override AuditLog Clone()
		{
			return new AuditLogDto
			{
				AuditLogId = AuditLogId,
				AccountId = AccountId,
				UserId = UserId,
				UnitId = UnitId,
				Message = Message,
				Timestamp = Timestamp,
				User = User?.Clone(),
				Unit = Unit?.Clone(),
				AccountName = AccountName,
				AccountStatus = AccountStatus,
				AccountFaviconUrl = AccountFaviconUrl,
				UserEmail = UserEmail,
				UserName = UserName,
				UserAvatarUrl = UserAvatarUrl,
				UnitKey = UnitKey,
				UnitName = UnitName,
				UnitModelName = UnitModelName,
				UnitSerialNumber = UnitSerialNumber,
				UnitLocationName = UnitLocationName
			};
		}
	}
}
