/*
 * Declares the managed entry points into the native licence library and the callback delegates
 * that the library invokes. A caller creates a licence object with CreateLicenseObject or
 * QueryLicenseKeyInfo and receives it as a LicenseSafeHandle. The caller then passes that handle
 * to the remaining calls to set request data, to activate, load or refresh, and to read results.
 * Strings and records come back through the callback delegates rather than as return values. Every
 * import uses the Cdecl convention, so the delegates are declared Cdecl as well.
 */
using System;
using System.Runtime.InteropServices;

namespace QuareZa {

    class Lic_API {
        /// <summary>
        /// The getter and setter are handed to native code. If native code keeps them beyond this
        /// call, the caller must hold references to both delegates for the object's lifetime,
        /// because the marshaller does not keep a delegate alive once the call returns.
        /// </summary>
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern LicenseSafeHandle CreateLicenseObject(GetParamCallback getter, SetParamCallback setter);
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern LicenseSafeHandle QueryLicenseKeyInfo([MarshalAs(UnmanagedType.LPStr)] string license_key, [MarshalAs(UnmanagedType.LPStr)] string trusted_storage, [MarshalAs(UnmanagedType.LPArray, SizeConst = 4)] uint[] version);
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteLicenseObject(IntPtr license_handle);
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void SetLicenseVersion(LicenseSafeHandle lic_handle, [MarshalAs(UnmanagedType.LPArray, SizeConst = 4)] uint[] version);
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void SetLicenseUserInfo(LicenseSafeHandle lic_handle, [MarshalAs(UnmanagedType.I4)] RequestParam index, [MarshalAs(UnmanagedType.LPWStr)] string value);
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ActivateLicense(LicenseSafeHandle lic_handle);
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int LoadLicense(LicenseSafeHandle lic_handle);
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int RefreshLicense(LicenseSafeHandle lic_handle);
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetLicenseRequestInfo(LicenseSafeHandle lic_handle, [MarshalAs(UnmanagedType.U4)] RequestParam param_id, PassStringCallback callback);
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetLicenseResponseInfo(LicenseSafeHandle lic_handle, [MarshalAs(UnmanagedType.LPStr)] string field_name, PassStringCallback callback);
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetLicenseVersion(LicenseSafeHandle lic_handle, [MarshalAs(UnmanagedType.U1)] bool from_response, [Out][MarshalAs(UnmanagedType.LPArray, SizeConst = 4)] uint[] version);
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetLicenseFeatureValue(LicenseSafeHandle lic_handle, [MarshalAs(UnmanagedType.I4)] LicenseFeature feat_idx);
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int64 GetModuleExpirationDate(LicenseSafeHandle lic_handle, ModuleId mod_id);
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetLicenseResponseAll(LicenseSafeHandle lic_handle, PassResponseCallback resp_cb);
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetLastLicenseError(LicenseSafeHandle lichandle, PassStringCallback extra_info);
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int IsFeatureEnabled(LicenseSafeHandle lic_handle, [MarshalAs(UnmanagedType.I4)] Functionality feat_idx);
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GetModuleInfo(LicenseSafeHandle lic_handle, ModuleId mod_id, PassModuleInfoCallback cb);
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void License_EnsureLibSslInitialized();
        [DllImport("SollavexLicenseNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ReplaceAndActivate(LicenseSafeHandle lic_handle, [MarshalAs(UnmanagedType.LPStr)] string new_license_key);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int GetParamCallback([MarshalAs(UnmanagedType.LPStr)] string param_name, [Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] buffer, ref uint buf_size);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int SetParamCallback([MarshalAs(UnmanagedType.LPStr)] string param_name, [MarshalAs(UnmanagedType.LPStr)] string param_value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int PassStringCallback([MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string value);

        // modules and response info callbacks
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int PassModuleInfoCallback(ModuleInfoNative info);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int PassResponseCallback(ResponseInfoNative info);

    } //class Lic_API
} // namespace
