/*
 * Contract that holds a LicenseFile and validates either it or a supplied file; some overloads
 * also return error messages through an out list.
 */
using System.Collections.Generic;
using Valrator.Libraries.Core.Licensing;

namespace Valrator.Libraries.Monitoring.Services
{
	public interface ILicenseService : IUnitPipelineServiceModelBase
	{
		LicenseFile LicenseFile
		{
			get;
		}

		bool Validate();
		bool Validate(out IList<string> errors);
		bool Validate(LicenseFile licenseFile);
		bool Validate(LicenseFile licenseFile, out IList<string> errors);
		void SetLicenseFile(LicenseFile licenseFile);
	}
}
