using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.Model;

namespace Valrator.Libraries.Monitoring.Services
{
	/// <summary>
	/// The account and unit fields of this unit, fetched from the sink API during the pipeline,
	/// and the activation saved when the unit was activated.
	/// </summary>
	public interface IAccountService : IUnitPipelineServiceModelBase
	{
		Account Account { get; }

		UnitFields UnitFields { get; }

		Activation Activation { get; }

		Task<Account> GetAccountAsync(CancellationToken cancelToken = default);

		Task<UnitFields> GetUnitFieldsAsync(CancellationToken cancelToken = default);

		void SetAccount(Account account);

		void SetUnitFields(UnitFields unitFields);

		/// <summary>
		/// Stores a copy of the activation and saves it to Activation.json.
		/// </summary>
		void SetActivation(Activation activation);

		Account GetActivatedAccount();

		UnitFields GetActivatedUnitFields();
	}
}
