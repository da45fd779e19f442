/*
 * Extends Unit with the id of the managed task it belongs to, and overrides Clone so that id is
 * copied along with the base copy constructor's work.
 */
using System;

namespace Valrator.Libraries.Model
{
	public sealed class ManageTaskUnit : Unit
	{
		#region Properties declaration block
		public long ManageTaskId { get; set; }
		#endregion

		#region Constructors
		public ManageTaskUnit() : base() { }

		/// <summary>
		/// The base constructor receives the argument before the null check below runs, so that
		/// check guards only this class's own copy step.
		/// </summary>
		public ManageTaskUnit(ManageTaskUnit manageTaskUnit) : base(manageTaskUnit)
		{
			if (manageTaskUnit == null) { throw new ArgumentNullException("manageTaskUnit"); }

			ManageTaskId = manageTaskUnit.ManageTaskId;
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Returns a ManageTaskUnit typed as Unit, so callers that need ManageTaskId must cast.
		/// </summary>
		public override Unit Clone()
		{
			return new ManageTaskUnit(this);
		}
		#endregion
	}
}
