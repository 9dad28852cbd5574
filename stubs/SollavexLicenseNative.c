/* Stand-in for the native licensing library SollavexLicenseNative, which can't be had here.
 * It exports every entry point that Lic_API declares and keeps the licence request for real,
 * but its licence server always refuses: no licence is ever granted, and nothing makes one.
 * Build: gcc -shared -fPIC -o libSollavexLicenseNative.so SollavexLicenseNative.c -lssl */
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/ssl.h>

/* ErrorType and RequestParam numbers of LicenseTypes.cs */
enum { NoError = 0, NoValidDataProvided = 4, NoLicenseRecord = 5, InvalidEncryption1 = 7,
       ActivationIsRequred = 17, LicenseKeyIsRequired = 18, MissingTrustedStorage = 23, KeyNotFound = 28 };
enum { rqpLicenseKey = 1, rqpUnknown_Last = 20 };

static const char *param_names[rqpUnknown_Last] = { "Invalid", "LicenseKey", "Version", "CompanyName",
    "ContactName", "Telephone", "EMail", "CountryID", "AdminEMail", "PrivateIP", "VolumeID", "MACAddress",
    "HostName", "NetbiosName", "DomainName", "InstallDir", "CustomData", "ResellerName", "InstallMode", "TenantId" };

typedef int (*GetParamCallback)(const char *param_name, uint8_t *buffer, uint32_t *buf_size);
typedef int (*SetParamCallback)(const char *param_name, const char *param_value);
typedef int (*PassStringCallback)(const char *name, const uint16_t *value);
typedef struct { uint64_t mod_id; int64_t expiration_date; } ModuleInfoNative;
typedef struct { const char *name; const uint16_t *value; } ResponseInfoNative;
typedef int (*PassModuleInfoCallback)(ModuleInfoNative info);
typedef int (*PassResponseCallback)(ResponseInfoNative info);

typedef struct {
    GetParamCallback getter;
    SetParamCallback setter; /* stores a granted licence, which never comes */
    uint16_t *request[rqpUnknown_Last];
    uint32_t version[4];
    int error;
    const char *info_name;
    uint16_t *info_value;
} License;

static uint16_t *u16dup(const uint16_t *s) {
    size_t n = 0;
    while (s[n]) n++;
    return memcpy(malloc((n + 1) * 2), s, (n + 1) * 2);
}

static uint16_t *utf8_to_utf16(const char *s) {
    size_t in = strlen(s), out = in * 2;
    uint16_t *w = calloc(in + 1, 2);
    char *from = (char *)s, *to = (char *)w;
    iconv_t cd = iconv_open("UTF-16LE", "UTF-8");
    iconv(cd, &from, &in, &to, &out);
    iconv_close(cd);
    return w;
}

/* Records the answer of a call as the object's last error, with its extra info if any. */
static int record(License *lic, int error, const char *info_name, const uint16_t *info_value) {
    free(lic->info_value);
    lic->error = error;
    lic->info_name = info_name;
    lic->info_value = info_value ? u16dup(info_value) : NULL;
    return error;
}

/* Reads a parameter through the getter: first its size, then its bytes. NULL when there is none. */
static char *read_param(License *lic, const char *name) {
    uint32_t size = 0;
    if (!lic->getter || !lic->getter(name, NULL, &size) || !size) return NULL;
    char *buf = calloc(size + 1, 1);
    if (lic->getter(name, (uint8_t *)buf, &size) == 0) return buf;
    free(buf);
    return NULL;
}

static void set_request(License *lic, int index, uint16_t *value) {
    free(lic->request[index]);
    lic->request[index] = value;
}

/* Uses the trusted storage given, or reads it through the getter when none is. */
static int activate(License *lic, const char *trusted_storage) {
    uint16_t *key = lic->request[rqpLicenseKey];
    if (!key || !key[0]) return record(lic, LicenseKeyIsRequired, NULL, NULL);
    char *read = trusted_storage ? NULL : read_param(lic, "TrustedStorage");
    if (!trusted_storage) trusted_storage = read;
    int error = trusted_storage && trusted_storage[0]
        ? record(lic, KeyNotFound, "LicenseKey", key) /* the licence server refuses */
        : record(lic, MissingTrustedStorage, NULL, NULL);
    free(read);
    return error;
}

License *CreateLicenseObject(GetParamCallback getter, SetParamCallback setter) {
    License *lic = calloc(1, sizeof(License));
    lic->getter = getter;
    lic->setter = setter;
    return lic;
}

void SetLicenseVersion(License *lic, const uint32_t version[4]) {
    memcpy(lic->version, version, sizeof(lic->version));
}

License *QueryLicenseKeyInfo(const char *license_key, const char *trusted_storage, const uint32_t version[4]) {
    License *lic = CreateLicenseObject(NULL, NULL);
    lic->request[rqpLicenseKey] = utf8_to_utf16(license_key ? license_key : "");
    SetLicenseVersion(lic, version);
    activate(lic, trusted_storage ? trusted_storage : "");
    return lic;
}

void DeleteLicenseObject(License *lic) {
    for (int i = 0; i < rqpUnknown_Last; i++) free(lic->request[i]);
    free(lic->info_value);
    free(lic);
}

void SetLicenseUserInfo(License *lic, int32_t index, const uint16_t *value) {
    if (index < 1 || index >= rqpUnknown_Last || !value) {
        record(lic, NoValidDataProvided, NULL, NULL);
        return;
    }
    set_request(lic, index, u16dup(value));
    record(lic, NoError, NULL, NULL);
}

int ActivateLicense(License *lic) {
    return activate(lic, NULL);
}

int ReplaceAndActivate(License *lic, const char *new_license_key) {
    if (!new_license_key || !new_license_key[0]) return record(lic, LicenseKeyIsRequired, NULL, NULL);
    set_request(lic, rqpLicenseKey, utf8_to_utf16(new_license_key));
    return activate(lic, NULL);
}

int LoadLicense(License *lic) {
    char *license = read_param(lic, "License");
    int error = license ? InvalidEncryption1 : NoLicenseRecord; /* the stand-in can't verify one */
    free(license);
    return record(lic, error, NULL, NULL);
}

int RefreshLicense(License *lic) {
    return record(lic, ActivationIsRequred, NULL, NULL);
}

int GetLicenseRequestInfo(License *lic, uint32_t param_id, PassStringCallback callback) {
    if (param_id < 1 || param_id >= rqpUnknown_Last || !lic->request[param_id])
        return record(lic, NoValidDataProvided, NULL, NULL);
    callback(param_names[param_id], lic->request[param_id]);
    return record(lic, NoError, NULL, NULL);
}

int GetLicenseResponseInfo(License *lic, const char *field_name, PassStringCallback callback) {
    return record(lic, ActivationIsRequred, NULL, NULL);
}

int GetLicenseResponseAll(License *lic, PassResponseCallback resp_cb) {
    return record(lic, ActivationIsRequred, NULL, NULL);
}

int GetLicenseVersion(License *lic, uint8_t from_response, uint32_t version[4]) {
    if (from_response) return record(lic, ActivationIsRequred, NULL, NULL);
    memcpy(version, lic->version, sizeof(lic->version));
    return record(lic, NoError, NULL, NULL);
}

/* nothing is licensed */
int GetLicenseFeatureValue(License *lic, int32_t feat_idx) {
    return 0;
}

int IsFeatureEnabled(License *lic, int32_t feat_idx) {
    return 0;
}

int64_t GetModuleExpirationDate(License *lic, uint64_t mod_id) {
    return 0;
}

int GetModuleInfo(License *lic, uint64_t mod_id, PassModuleInfoCallback cb) {
    ModuleInfoNative info = { mod_id, GetModuleExpirationDate(lic, mod_id) };
    cb(info);
    return record(lic, NoError, NULL, NULL);
}

int GetLastLicenseError(License *lic, PassStringCallback extra_info) {
    if (lic->info_name && extra_info) extra_info(lic->info_name, lic->info_value);
    return lic->error;
}

void License_EnsureLibSslInitialized(void) {
    OPENSSL_init_ssl(0, NULL);
}
