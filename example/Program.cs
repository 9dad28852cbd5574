/*
 * Takes a licence key, company, contact and email from the command line and runs them once through
 * Lic_API: fill the request, set the version, activate, then load. An optional fifth argument
 * preloads the "TrustedStorage" value from a file. Parameters live in a static dictionary that
 * GetParam reads and SetParam writes, and both are handed to the licence object as callbacks. Each
 * result is printed as its ErrorType name, followed by the features and the main module's expiry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using static QuareZa.Lic_API;

namespace QuareZa {
    /// <summary>
    /// A caller of the bindings: keeps its parameters in memory, fills a licence request and activates it.
    /// </summary>
    static class Program {
        /// <summary>
        /// Holds raw bytes, so file contents are kept unchanged while SetParam stores strings as
        /// UTF-8.
        /// </summary>
        static readonly Dictionary<string, byte[]> parameters = new Dictionary<string, byte[]>();

        // Without a buffer (or with one too small) it answers non-zero with the bytes needed, 0 for no such value.
        static int GetParam(string param_name, byte[] buffer, ref uint buf_size) {
            byte[] value = parameters.GetValueOrDefault(param_name, new byte[0]);
            // With a buffer that is too small, only buf_size is set: for a 5-byte value and
            // buf_size 3, it returns 1 and sets buf_size to 5.
            if (buffer == null || buf_size < value.Length) {
                buf_size = (uint)value.Length;
                return 1;
            }
            value.CopyTo(buffer, 0);
            buf_size = (uint)value.Length;
            return 0;
        }

        // Stores a granted licence for the next LoadLicense.
        static int SetParam(string param_name, string param_value) {
            parameters[param_name] = Encoding.UTF8.GetBytes(param_value);
            return 0;
        }

        static int Main(string[] args) {
            if (args.Length < 4) {
                Console.WriteLine("usage: KEY COMPANY CONTACT EMAIL [TRUSTED_STORAGE_FILE]");
                return 1;
            }
            if (args.Length > 4) parameters["TrustedStorage"] = File.ReadAllBytes(args[4]);
            GetParamCallback getter = GetParam;
            SetParamCallback setter = SetParam;
            PassStringCallback print = (name, value) => { Console.WriteLine($"  {name}: {value}"); return 0; };
            // Index i here takes args[i], so the first four arguments fill key, company, contact
            // and email in that order.
            RequestParam[] request = { RequestParam.rqpLicenseKey, RequestParam.rqpCompanyName, RequestParam.rqpContactName, RequestParam.rqpEMail };
            uint[] version = { 1, 0, 0, 0 };

            License_EnsureLibSslInitialized();
            using (LicenseSafeHandle lic = CreateLicenseObject(getter, setter)) {
                Console.WriteLine("Request:");
                for (int i = 0; i < request.Length; i++) {
                    SetLicenseUserInfo(lic, request[i], args[i]);
                    GetLicenseRequestInfo(lic, request[i], print);
                }
                SetLicenseVersion(lic, version);
                GetLicenseVersion(lic, false, version);
                Console.WriteLine("  Version: " + string.Join(".", version));
                Console.WriteLine("ActivateLicense: " + (ErrorType)ActivateLicense(lic));
                string extra_info = "";
                // The lambda keeps only the last name/value pair passed, and extra_info stays
                // empty if none is passed.
                ErrorType last = (ErrorType)GetLastLicenseError(lic, (name, value) => { extra_info = $" ({name}: {value})"; return 0; });
                Console.WriteLine($"GetLastLicenseError: {last}{extra_info}");
                Console.WriteLine("LoadLicense: " + (ErrorType)LoadLicense(lic));
                foreach (Functionality feature in Enum.GetValues<Functionality>())
                    Console.WriteLine($"IsFeatureEnabled({feature}): {IsFeatureEnabled(lic, feature)}");
                GetModuleInfo(lic, ModuleId.MODULE_MAIN, info => {
                    Console.WriteLine($"GetModuleInfo: {info.mod_id} ({(UInt64)info.mod_id}), expires {info.expiration_date}");
                    return 0;
                });
            }
            // Keeps both delegates reachable until the using block has disposed the licence object
            // that was given them.
            GC.KeepAlive(getter);
            GC.KeepAlive(setter);
            return 0;
        }
    }
}
