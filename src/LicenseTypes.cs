/*
 * Defines the enums, structure layouts and handle type shared with the native licence interface.
 * Enum members are passed to native calls as integers, so each value must equal its native
 * counterpart. Several enums number their members implicitly from zero, which makes member order
 * part of that contract. LicenseSafeHandle owns one native licence object, and the two structs
 * describe records that native code passes by value to the module and response callbacks.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using static QuareZa.Lic_API;

namespace QuareZa {
    /// <summary>
    /// The first two values exceed Int64.MaxValue, so the base type must stay UInt64. The values
    /// are sent to native code unchanged and must match it exactly.
    /// </summary>
    public enum ModuleId : UInt64 {
        MODULE_MAIN = 17438325001685375006,
        MODULE_SECONDARY = 12689232839647199112,
        MODULE_MAINTENANCE = 453852899637610164,
        MODULE_SUPPORT = 198269272778929260,
        MODULE_GENERIC1 = 1586153690594440616,
        MODULE_GENERIC2 = 1586153690594457000
    }
    /// <summary>
    /// Members after rqpInvalid take consecutive values, so rqpTenantId is 0 + 19 = 19. Inserting
    /// or reordering a member shifts every later value and breaks the match with the native enum.
    /// </summary>
    enum RequestParam : int {
        rqpInvalid = 0,     // to make types identical to native one
        rqpLicenseKey, // = 1, 
        rqpVersion, // = 2, 
        rqpCompanyName, // = 3, 
        rqpContactName, // = 4, 
        rqpTelephone, // = 5, 
        rqpEMail, // = 6,
        rqpCountryID, // = 7, 
        rqpAdminEMail, // = 8, 
        rqpPrivateIP, // = 9, 
        rqpVolumeID, // = 10, 
        rqpMACAddress, // = 11, 
        rqpHostName, // = 12, 
        rqpNetbiosName, // = 13, 
        rqpDomainName, // = 14, 
        rqpInstallDir, // = 15, 
        rqpCustomData, // = 16, 
        rqpResellerName, //  = 17, 
        rqpInstallMode, //  = 18, 
        rqpTenantId, //  = 19, 
        rqpUnknown_Last, // = 20  - SET ITSELF AFTER LAST ITEM !!!
    };

    /// <summary>
    /// Numbered implicitly like RequestParam, so licfeat_UnknownLast ends up as 9, one past the
    /// last real feature index.
    /// </summary>
    enum LicenseFeature : int {
        licfeat_IsValid = 0,
        licfeat_IsEnabled, // = 1, 
        licfeat_IsDemo, // = 2, 
        licfeat_IsStandard, // = 3, 
        licfeat_IsProfessional, // = 4, 
        licfeat_MaxSimCalls, // = 5, 
        licfeat_MaxG729Channels, // = 6, 
        licfeat_LicenseLevel, // = 7, 
        licfeat_ReviewStatus, // = 8, 
        licfeat_UnknownLast, // = 9, // always last one
    };

    /// <summary>
    /// Last has no explicit value, so it follows PostalAddressResubmitted and equals 9, one past
    /// the highest status.
    /// </summary>
    public enum ReviewStatusEnum {
        PendingReview = 0,
        Reviewed_OK = 1,
        Reviewed_WrongDetails = 2,
        Resubmitted = 3,
        UnknownNotReviewed = 4,
        Cancelled = 5,
        PostalAddressUpdated = 6,	// = 6, PostalAddressUpdated
        PostalAddressNotOK = 7,		// PostalAddressNotOK
        PostalAddressResubmitted = 8,	// PostalAddressResubmitted
        Last,
    }

    /// <summary>
    /// Values run consecutively from NoError, so the generic HttpsError is 37, the HttpsErr_
    /// members occupy 38 to 47, and HttpsError_Last_Unknown ends at 48.
    /// </summary>
    public enum ErrorType : int {
        NoError = 0,                    //  0
        NotInitialized,             // =1 , 
        MemoryPatched, // = 2, 
        NotEnoughData, // = 3, 
        NoValidDataProvided, // = 4, 
        NoLicenseRecord, // = 5, 
        Unexpected, // = 6, 
        InvalidEncryption1, // = 7, 
        InvalidEncryption2, // = 8, 
        InvalidEncryption3, // = 9, 
        InvalidEncryption4, // = 10, 
        InvalidEncryption5, // = 11, 
        InvalidEncryption6, // = 12, 
        WrongCRC, // = 13, 
        WrongDataSize, // = 14, 
        ActivationInfoIsAbsent, // = 15, 
        BindingDoesntMatch, // = 16, 
        ActivationIsRequred, // = 17, 
        LicenseKeyIsRequired, // = 18, 
        RequestedVersionIsNotValid, // = 19, 
        MandatoryRequestInfoIsAbsent, // = 20, 
        FailedToGetNetworkAdaptersInfo, // = 21, 
        FailedToFindSuitableNetworkAdapter, // = 22, 
        MissingTrustedStorage, // = 23, 
        InvalidResponseXml, // = 24, 
        MacLimitReached, // = 25, 
        KeyNotEnabled, // = 26, 
        UnknownErpFailure401, // = 27, 
        KeyNotFound, // = 28, 
        ErpServerError, // = 29, 
        NewKeyMaintenanceIsExpired, // = 30, 
        NewKeyIsExpired, // = 31, 
        NewKeyIsFree, // = 32, 
        OldKeyProductTypeIsDeprecated, // = 33, 
        NewKeyProductTypeIsDeprecated, // = 34, 
        OldKeyIsNotBoundToFqdn, // = 35, 
        NewKeyIsBoundToFqdn, // = 36, 
        HttpsError, // generic Https error  = 37, 
        HttpsErr_InvalidHost, // = 38, 
        HttpsErr_ErrorTCP, // = 39, 
        HttpsErr_RecvTimeout, // = 40, 
        HttpsErr_TlsHandshakeFailed, // = 41, 
        HttpsErr_MissingTrustedStorage, // = 42, 
        HttpsErr_InvalidTrustedStorage, // = 43, 
        HttpsErr_InvalidTSLength, // = 44, 
        HttpsErr_InvalidResponseHeader, // = 45, 
        HttpsErr_FailedResponse, // = 46, 
        HttpsErr_InvalidResponse, // = 47, 
        HttpsError_Last_Unknown, //  48
    };

    // Functions
    public enum Functionality : int {
        /// <summary>
        /// Each member is a distinct single bit (1, 2, 4, 8, 16, 32), and IsFeatureEnabled passes
        /// the value as a 32-bit integer.
        /// </summary>
        BridgesAllowed = 0x1,
        QueuesAllowed = 0x2,
        CallRecordingAllowed = 0x4,
        FaxAllowed = 0x8,

        MultipleTrunksAllowed = 0x10,
        ReportsAllowed = 0x20,
    };

    public enum InstallationMode {
        Unspecified = 0,
        SingleInstall = 1,
        MultiInstall = 2,
    };

    /// <summary>
    /// The native licence object. The marshaller creates it through the parameterless constructor,
    /// and releasing it frees the object through the IntPtr overload of DeleteLicenseObject.
    /// </summary>
    class LicenseSafeHandle : SafeHandleZeroOrMinusOneIsInvalid {
        /// <summary>
        /// base(true) marks the object as owned, so Dispose or finalization runs ReleaseHandle. A
        /// handle of 0 or -1 counts as invalid and is never released, so callers test IsInvalid
        /// before use.
        /// </summary>
        public LicenseSafeHandle() : base(true) { }

        protected override bool ReleaseHandle() {
            // Returning true reports success to the runtime, because DeleteLicenseObject returns
            // nothing to check.
            DeleteLicenseObject(handle);
            return true;
        }
    }

    /// <summary>
    /// Passed by value to PassModuleInfoCallback.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct ModuleInfoNative {
        /// <summary>
        /// Sequential layout keeps the fields in declared order, an eight-byte module id followed
        /// by an eight-byte expiration value, and this order must match the native record.
        /// </summary>
        public ModuleId mod_id;
        public Int64 expiration_date;
    }

    /// <summary>
    /// One field of the licence response, passed by value to PassResponseCallback; name arrives as
    /// ANSI and value as UTF-16, as PassStringCallback passes them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct ResponseInfoNative {
        /// <summary>
        /// The marshaller copies both pointed-to strings into managed strings when the record is
        /// handed to the callback.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)] public string name;
        [MarshalAs(UnmanagedType.LPWStr)] public string value;
    }

} // namespace end
