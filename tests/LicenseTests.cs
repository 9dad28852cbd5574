/*
 * Drives Lic_API through xUnit, where each test gets a fresh licence object built in the
 * constructor. The getter reads the parameters dictionary that the tests fill, and the setter
 * drops every value. Name/value pairs reported through pass collect in passed. LastError clears
 * passed before it asks for the last error, so later checks see only that call's pairs. The tests
 * check error codes while nothing is activated, key handling, the version round trip and handle
 * disposal.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xunit;
using static QuareZa.Lic_API;

namespace QuareZa {
    /// <summary>
    /// Calls Lic_API as its callers do, against the stand-in from stubs/, whose licence server always refuses.
    /// </summary>
    public class LicenseTests : IDisposable {
        /// <summary>
        /// Mixes accented Latin, CJK and an emoji (four UTF-8 bytes), so the request round trip
        /// checks that such text comes back unchanged.
        /// </summary>
        const string Company = "Müller & Søn 株式会社 😀";
        readonly Dictionary<string, string> parameters = new Dictionary<string, string>();
        readonly List<(string, string)> passed = new List<(string, string)>();
        /// <summary>
        /// The delegates are fields, so they stay reachable for as long as lic, which was given
        /// them.
        /// </summary>
        readonly GetParamCallback getter;
        /// <summary>
        /// Drops every value, so nothing granted during a test is stored for later reads.
        /// </summary>
        readonly SetParamCallback setter = (name, value) => 0;
        readonly PassStringCallback pass;
        readonly LicenseSafeHandle lic;

        public LicenseTests() {
            getter = GetParam;
            pass = (name, value) => { passed.Add((name, value)); return 0; };
            lic = CreateLicenseObject(getter, setter);
        }

        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so no licence
        /// state carries over between tests.
        /// </summary>
        public void Dispose() => lic.Dispose();

        // The size first (no buffer), then the bytes; size 0 means no such value.
        int GetParam(string name, byte[] buffer, ref uint size) {
            // A stored string is served as UTF-8 bytes: "storage" gives 7 bytes, and an absent
            // name gives 0.
            byte[] value = parameters.TryGetValue(name, out string text) ? Encoding.UTF8.GetBytes(text) : new byte[0];
            size = (uint)value.Length;
            if (buffer == null) return 1;
            value.CopyTo(buffer, 0);
            return 0;
        }

        ErrorType LastError(LicenseSafeHandle handle) {
            passed.Clear();
            return (ErrorType)GetLastLicenseError(handle, pass);
        }

        [Fact]
        public void LicenceObjectIsFreedOnDispose() {
            LicenseSafeHandle other = CreateLicenseObject(getter, setter);
            Assert.False(other.IsInvalid);
            other.Dispose();
            Assert.True(other.IsClosed);
            // After Dispose the handle is closed, so passing it to a call throws
            // ObjectDisposedException instead of reaching the library.
            Assert.Throws<ObjectDisposedException>(() => RefreshLicense(other));
        }

        [Fact]
        public void RequestKeepsValuesAndVersion() {
            SetLicenseUserInfo(lic, RequestParam.rqpCompanyName, Company);
            Assert.Equal(ErrorType.NoError, (ErrorType)GetLicenseRequestInfo(lic, RequestParam.rqpCompanyName, pass));
            Assert.Equal(("CompanyName", Company), Assert.Single(passed));
            // untouched starts at 9s so the test can tell whether a failing call wrote to it.
            uint[] version = new uint[4], untouched = { 9, 9, 9, 9 };
            SetLicenseVersion(lic, new uint[] { 1, 2, 3, 4 });
            Assert.Equal(ErrorType.NoError, (ErrorType)GetLicenseVersion(lic, false, version));
            Assert.Equal(new uint[] { 1, 2, 3, 4 }, version);
            // With true, the call fails with ActivationIsRequred while nothing is activated and
            // leaves the array as it was.
            Assert.Equal(ErrorType.ActivationIsRequred, (ErrorType)GetLicenseVersion(lic, true, untouched));
            Assert.Equal(new uint[] { 9, 9, 9, 9 }, untouched);
        }

        [Fact]
        public void RequestRefusesUnknownAndUnsetParameters() {
            // The result of this call is not checked; the failure is read back through the last
            // error instead.
            SetLicenseUserInfo(lic, RequestParam.rqpInvalid, Company);
            Assert.Equal(ErrorType.NoValidDataProvided, LastError(lic));
            Assert.Equal(ErrorType.NoValidDataProvided, (ErrorType)GetLicenseRequestInfo(lic, RequestParam.rqpUnknown_Last, pass));
            // Telephone was never set, so asking for it fails and pass is never called.
            Assert.Equal(ErrorType.NoValidDataProvided, (ErrorType)GetLicenseRequestInfo(lic, RequestParam.rqpTelephone, pass));
            Assert.Empty(passed);
        }

        [Fact]
        public void LibSslInitialisesTwice() {
            License_EnsureLibSslInitialized();
            License_EnsureLibSslInitialized();
        }

        [Fact]
        public void ActivationIsRefusedByTheLicenceServer() {
            // The checks fail in order: first no key, then no "TrustedStorage" value from the
            // getter, then a key the server does not find.
            Assert.Equal(ErrorType.LicenseKeyIsRequired, (ErrorType)ActivateLicense(lic));
            SetLicenseUserInfo(lic, RequestParam.rqpLicenseKey, "KEY-1");
            Assert.Equal(ErrorType.MissingTrustedStorage, (ErrorType)ActivateLicense(lic));
            parameters["TrustedStorage"] = "storage";
            Assert.Equal(ErrorType.KeyNotFound, (ErrorType)ActivateLicense(lic));
            Assert.Equal(ErrorType.KeyNotFound, LastError(lic));
            Assert.Equal(("LicenseKey", "KEY-1"), Assert.Single(passed));
        }

        [Fact]
        public void ReplaceAndActivateTakesTheNewKey() {
            parameters["TrustedStorage"] = "storage";
            // An empty key is refused with the same code as an unset key.
            Assert.Equal(ErrorType.LicenseKeyIsRequired, (ErrorType)ReplaceAndActivate(lic, ""));
            Assert.Equal(ErrorType.KeyNotFound, (ErrorType)ReplaceAndActivate(lic, "KEY-2"));
            // The new key replaced the old one in the request even though activation failed.
            GetLicenseRequestInfo(lic, RequestParam.rqpLicenseKey, pass);
            Assert.Equal(("LicenseKey", "KEY-2"), Assert.Single(passed));
            Assert.Equal(ErrorType.ActivationIsRequred, (ErrorType)RefreshLicense(lic));
        }

        [Fact]
        public void StoredLicenceIsReadThroughTheGetter() {
            // With "License" absent the getter reports size 0, which gives NoLicenseRecord; a
            // stored value that is not a licence gives InvalidEncryption1.
            Assert.Equal(ErrorType.NoLicenseRecord, (ErrorType)LoadLicense(lic));
            parameters["License"] = "stored";
            Assert.Equal(ErrorType.InvalidEncryption1, (ErrorType)LoadLicense(lic));
        }

        [Fact]
        public void KeyQueryIsRefused() {
            uint[] version = { 1, 2, 3, 4 }, read = new uint[4];
            // The query's outcome is read as the last error on the returned handle, which the
            // using block disposes.
            using (LicenseSafeHandle query = QueryLicenseKeyInfo("KEY-3", "storage", version)) {
                Assert.Equal(ErrorType.KeyNotFound, LastError(query));
                Assert.Equal(("LicenseKey", "KEY-3"), Assert.Single(passed));
                GetLicenseVersion(query, false, read);
                Assert.Equal(version, read);
            }
            // An empty storage string fails with MissingTrustedStorage.
            using (LicenseSafeHandle query = QueryLicenseKeyInfo("KEY-3", "", version))
                Assert.Equal(ErrorType.MissingTrustedStorage, LastError(query));
        }

        [Fact]
        public void ResponseNeedsActivation() {
            Assert.Equal(ErrorType.ActivationIsRequred, (ErrorType)GetLicenseResponseInfo(lic, "LicenseKey", pass));
            // Before activation neither call reaches its callback, so passed stays empty.
            Assert.Equal(ErrorType.ActivationIsRequred, (ErrorType)GetLicenseResponseAll(lic, info => { passed.Add((info.name, info.value)); return 0; }));
            Assert.Empty(passed);
        }

        [Fact]
        public void NothingIsLicensed() {
            var modules = new List<ModuleInfoNative>();
            Assert.Equal(0, GetLicenseFeatureValue(lic, LicenseFeature.licfeat_IsValid));
            Assert.Equal(0, IsFeatureEnabled(lic, Functionality.FaxAllowed));
            Assert.Equal(0, GetModuleExpirationDate(lic, ModuleId.MODULE_MAIN));
            // Without a licence, every query above answers 0, yet GetModuleInfo still succeeds and
            // reports the main module with expiration_date 0.
            Assert.Equal(ErrorType.NoError, (ErrorType)GetModuleInfo(lic, ModuleId.MODULE_MAIN, info => { modules.Add(info); return 0; }));
            ModuleInfoNative module = Assert.Single(modules);
            Assert.Equal(ModuleId.MODULE_MAIN, module.mod_id);
            Assert.Equal(0, module.expiration_date);
        }

        [Fact]
        public void LastErrorFollowsTheLatestCall() {
            parameters["TrustedStorage"] = "storage";
            // Both results are ignored: only the latest call decides the last error, so the
            // KeyNotFound from activation is replaced.
            ReplaceAndActivate(lic, "KEY-4");
            LoadLicense(lic);
            Assert.Equal(ErrorType.NoLicenseRecord, LastError(lic));
            Assert.Empty(passed);
        }
    }
}
