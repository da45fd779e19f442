using System;

namespace Valrator.Monitor.MonitorApi
{
    /// <summary>
    /// The code a registered unit records in its activation: the unit's model name and serial
    /// number, upper case, joined by a dash (e.g. "APS7-VS-0001"). Nothing in the agent checks it;
    /// it names the unit the activation belongs to.
    /// </summary>
    public static class ActivationCode
    {
        public static string GetActivationCode(string modelName, string serialNumber)
        {
            if (string.IsNullOrEmpty(modelName) || string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }

            return (modelName.Trim() + "-" + serialNumber.Trim()).ToUpperInvariant();
        }
    }
}
