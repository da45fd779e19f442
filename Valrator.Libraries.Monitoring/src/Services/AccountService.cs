/*
 * Keeps the current account, unit fields and activation record for the monitoring pipeline. At
 * construction it loads the activation from the settings file, and any account or unit fields
 * stored in that activation become the starting values. When reporting is enabled, each pipeline
 * run fetches the account and unit fields from the sink API using the unit key. It then clears the
 * stored activation data once the fetched account matches it and is not a Unit account, and puts
 * clones of all three values on the pipeline data. The GetActivated methods choose between the
 * live values and those stored in the activation.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using Valrator.Libraries.WebApi.SinkApi;

namespace Valrator.Libraries.Monitoring.Services
{
    /// <summary>
    /// This class gets Account and UnitField data durring the monitoring pipeline
    /// </summary>
    public class AccountService : UnitPipelineServiceModelBase, IAccountService
    {
        public AccountService(
            Logger logger,
            IUnitKeyService unitKeyService,
            ISettingsService settingsService,
            ISinkApiClientService sinkApiClientService
        ) : base(logger)
        {
            _unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _sinkApiClientService = sinkApiClientService ?? throw new ArgumentNullException(nameof(sinkApiClientService));

            // Load can return null (checked below), in which case Account and UnitFields stay null
            // until the first pipeline run or a Set call.
            Activation = _settingsService.Load<Activation>(Services.SettingsService.ActivationFile);
            if (Activation != null)
            {
                _logger.Log(LogLevel.Information, $"Loaded activation: {Activation}");

                if (Activation.ActivatedAccount != null)
                {
                    Account = Activation.ActivatedAccount;
                }

                if (Activation.ActivatedUnitFields != null)
                {
                    UnitFields = Activation.ActivatedUnitFields;
                }
            }
        }

        public override async Task<UnitPipelineData> ProcessPipelineStepAsync(UnitPipelineData unitPipelineData, CancellationToken cancelToken = default)
        {
            _logger.Log(LogLevel.Trace, $"{nameof(ProcessPipelineStepAsync)}: {unitPipelineData}");

            // With reporting disabled the input is returned unchanged, no API call is made, and
            // the stored values keep whatever they held before.
            if (!unitPipelineData.MonitoringSettings.ReportingEnabled)
            {
                _logger.Log(LogLevel.Debug, "Monitor reporting disabled. Skipping " + PipelineStepName + " pipeline step.");
                return unitPipelineData;
            }

            return await RunPipelineStepAsync(async (upd, ct) =>
            {
                try
                {
                    // Account must be assigned before UpdateActivationData, which compares it with
                    // the activated account. If either fetch throws, the later steps are skipped
                    // and upd goes back without new values.
                    Account = await GetAccountAsync(ct).ConfigureAwait(false);
                    UnitFields = await GetUnitFieldsAsync(ct).ConfigureAwait(false);

                    // This may replace Activation, so the clone taken below reflects the cleared
                    // activation rather than the loaded one.
                    UpdateActivationData(ct);

                    // The ?. operator leaves the pipeline field null when the service holds no
                    // value.
                    upd.Account = Account?.Clone();
                    upd.UnitFields = UnitFields?.Clone();
                    upd.Activation = Activation?.Clone();
                }
                catch (Exception)
                {
                    //swallow; do not crash the pipeline.
                }

                return upd;
            }, unitPipelineData, cancelToken).ConfigureAwait(false);
        }

        public Account Account
        {
            get => _account;
            private set => SetProperty(ref _account, value);
        }
        public UnitFields UnitFields
        {
            get => _unitFields;
            private set => SetProperty(ref _unitFields, value);
        }
        public Activation Activation
        {
            get => _activation;
            private set => SetProperty(ref _activation, value);
        }

        public async Task<Account> GetAccountAsync(
            CancellationToken cancelToken = default
        )
        {
            _logger.Log(LogLevel.Trace, nameof(GetAccountAsync));

            var sw = Stopwatch.StartNew();
            // The cancellation token goes both to CallApiAsync and to the client call inside the
            // lambda.
            var account = await _sinkApiClientService
                .CallApiAsync<AccountApiClient, Account>(
                    client => client.GetAccountAsync(_unitKeyService.UnitKey, cancelToken),
                    cancelToken
                ).ConfigureAwait(false);
            sw.Stop();

            _logger.Log(LogLevel.Information, $"Got account data: {account?.Name ?? "<none>"} ({sw.ElapsedMilliseconds:n0}ms).");

            return account;
        }

        public async Task<UnitFields> GetUnitFieldsAsync(
            CancellationToken cancelToken = default
        )
        {
            _logger.Log(LogLevel.Trace, nameof(GetUnitFieldsAsync));

            var sw = Stopwatch.StartNew();
            var unitFields = await _sinkApiClientService
                .CallApiAsync<UnitApiClient, UnitFields>(
                    client => client.GetUnitFieldsAsync(_unitKeyService.UnitKey, cancelToken),
                    cancelToken
                ).ConfigureAwait(false);

            _logger.Log(LogLevel.Information, $"Got unit fields ({sw.ElapsedMilliseconds:n0}ms). :: {unitFields}");

            return unitFields;
        }

        public void SetAccount(Account account)
        {
            _logger.Log(LogLevel.Trace, $"{nameof(SetAccount)}: {account}");
            Account = account;
        }

        public void SetUnitFields(UnitFields unitFields)
        {
            _logger.Log(LogLevel.Trace, $"{nameof(SetUnitFields)}: {unitFields}");
            UnitFields = unitFields;
        }

        public void SetActivation(Activation activation)
        {
            _logger.Log(LogLevel.Trace, $"{nameof(SetActivation)}: {activation}");

            // The argument's clone is both the in-memory Activation and what gets saved, so the
            // file and the property match after this call.
            Activation = activation.Clone();
            _settingsService.Save(Activation, Services.SettingsService.ActivationFile);
        }

        public Account GetActivatedAccount()
        {
            // This returns null only when neither a live account nor an activated account exists.
            if (Account == null && Activation?.ActivatedAccount == null) { return null; }

            // The live Account wins only when it is not a Unit account and its AccountId equals
            // the activated account's. For example, live id 7 and activated id 7 return the live
            // account, while activated id 9 returns the activated one. When the activation holds
            // no account, the comparison fails and the final line returns Account.
            if (Account != null && Account.Type != AccountType.Unit && Account.AccountId == Activation?.ActivatedAccount?.AccountId)
            {
                return Account;
            }

            return Activation?.ActivatedAccount ?? Account;
        }

        public UnitFields GetActivatedUnitFields()
        {
            if (UnitFields == null && Activation?.ActivatedUnitFields == null) { return null; }

            if (UnitFields != null)
            {
                var account = GetActivatedAccount();
                // The Unit check uses the account chosen by GetActivatedAccount, not UnitFields
                // itself. A null account passes this check because null differs from Unit.
                if (account?.Type != AccountType.Unit && UnitFields.AccountId == Activation?.ActivatedUnitFields?.AccountId)
                {
                    return UnitFields;
                }
            }

            // The activation's stored unit fields take priority, and the live UnitFields are used
            // only when the activation has none.
            return Activation?.ActivatedUnitFields ?? UnitFields;
        }


        private void UpdateActivationData(
            CancellationToken cancelToken = default
        )
        {
            // Without both a live account and an activated account there is nothing to compare, so
            // the activation is left as is.
            if (Account == null || Activation?.ActivatedAccount == null) { return; }

            try
            {
                //update the activation if this is the same account as the activated account and not an unassigned account
                if (Account.Type != AccountType.Unit && Account.AccountId == Activation.ActivatedAccount.AccountId)
                {
                    // Clearing the stored account and unit fields makes the GetActivated methods
                    // fall back to live values. It also means later constructions start without
                    // these seeded values once SetActivation has saved the file.
                    var newActivation = Activation.Clone();
                    newActivation.IsPendingProvisioning = false;
                    newActivation.ActivatedAccount = null;
                    newActivation.ActivatedUnitFields = null;

                    SetActivation(newActivation);
                }
            }
            catch (Exception ex)
            {
                // Save or clone failures are logged, not rethrown, so the pipeline step continues
                // with the fetched data.
                _logger.Log(LogLevel.Error, ex, "Unable to update the activation data.");
            }
        }


        private readonly IUnitKeyService _unitKeyService;

        private readonly ISettingsService _settingsService;

        private readonly ISinkApiClientService _sinkApiClientService;


        /// <summary>
        /// These backing fields are written only through the private property setters, which go
        /// through SetProperty.
        /// </summary>
        private Account _account;
        private UnitFields _unitFields;
        private Activation _activation;
    }
}
