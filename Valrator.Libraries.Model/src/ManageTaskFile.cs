/*
 * Holds one file attached to a task run: its ids, ordering, name, size, media type, optional
 * inline bytes, storage path and timestamp, with camel-case JSON keys set by Newtonsoft
 * attributes. Both Clone overloads build their copy through the copy constructor.
 */
using Newtonsoft.Json;
using System;

namespace Valrator.Libraries.Model
{
	public sealed class ManageTaskFile : ICloneable
	{
		#region Properties declaration block
		[JsonProperty("manageTaskInstanceId")]
		public long ManageTaskInstanceId { get; set; }

		[JsonProperty("manageTaskId")]
		public long ManageTaskId { get; set; }

		[JsonProperty("manageTaskFileId")]
		public long ManageTaskFileId { get; set; }

		/// <summary>
		/// Nullable, so a file can have no ordering position, and null stays distinct from 0.
		/// </summary>
		[JsonProperty("sequence")]
		public int? Sequence { get; set; }

		[JsonProperty("fileName")]
		public string FileName { get; set; }

		[JsonProperty("contentLength")]
		public long ContentLength { get; set; }

		[JsonProperty("contentType")]
		public string ContentType { get; set; }

		[JsonProperty("contentBytes")]
		public byte[] ContentBytes { get; set; }

		[JsonProperty("storagePath")]
		public string StoragePath { get; set; }

		[JsonProperty("timestamp")]
		public DateTime Timestamp { get; set; }
		#endregion

		#region Constructors
		public ManageTaskFile() : base() { }

		/// <summary>
		/// A null source throws ArgumentNullException. ManageTaskInstance's copy constructor
		/// instead returns an instance left at its defaults.
		/// </summary>
		public ManageTaskFile(ManageTaskFile manageTaskFile)
		{
			if (manageTaskFile == null) { throw new ArgumentNullException("manageTaskFile"); }

			ManageTaskFileId = manageTaskFile.ManageTaskFileId;
			ManageTaskId = manageTaskFile.ManageTaskId;
			ManageTaskInstanceId = manageTaskFile.ManageTaskInstanceId;
			Sequence = manageTaskFile.Sequence;
			FileName = manageTaskFile.FileName;
			ContentLength = manageTaskFile.ContentLength;
			ContentType = manageTaskFile.ContentType;
			// Only the array reference is copied, so the clone and the source share the same
			// bytes, and writing into one array changes both.
			ContentBytes = manageTaskFile.ContentBytes;
			StoragePath = manageTaskFile.StoragePath;
			Timestamp = manageTaskFile.Timestamp;
		}
		#endregion

		#region Public methods

		public ManageTaskFile Clone()
		{
			return new ManageTaskFile(this);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		#endregion
	}
}
