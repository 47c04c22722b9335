// Stand-in for the native id3Bioseal library, which can't be had here. It is written from the
// DllImport callers in src/; it is not the real library, and its seal, manifest, LOTL and TSL
// formats are plain JSON chosen for it alone, laid out in README.md beside it.
// This header holds the calling conventions and the objects that several parts share.
#pragma once
#include <cstdint>
#include <cstring>
#include <functional>
#include <ctime>
#include <map>
#include <memory>
#include <string>
#include <utility>
#include <vector>
#include <nlohmann/json.hpp>

using json = nlohmann::ordered_json;

#define API extern "C" __attribute__((visibility("default")))

#define STANDIN_VERSION_MAJOR 1
#define STANDIN_VERSION_MINOR 0
#define STANDIN_VERSION_BUILD 0

// BiosealError codes (src/BiosealTypes.cs).
enum {
    E_SMALL = -1, E_ABSENT = -2,
    E_HANDLE = -8001, E_PARAM = -8002, E_CALLBACK = -8003, E_NOTFOUND = -8005, E_INTERNAL = -8007,
    E_DOWNLOAD = -8008, E_FORMAT = -8009, E_LOTL = -8010, E_TSL = -8011, E_MANIFEST = -8012,
    E_UNSUPPORTED = -8013, E_DECODING = -8014, E_EXPIRED = -8015, E_CHAIN = -8016,
    E_SIGNATURE = -8017, E_USAGE = -8018, E_CERT_EXPIRED = -8019, E_DECRYPTION = -8021,
    E_LANGUAGE = -8022, E_NOT_DECODED = -8023, E_NEED_VERIFY = -8026, E_NO_SIGNATURE = -8027,
    E_WRONG_PREFIX = -8033,
};

// FieldExtensionType.
enum { X_NONE = 0, X_UNKNOWN = 1, X_IMAGE = 2, X_PORTRAIT = 3, X_BIOMETRIC = 4, X_COMPRESSION = 5, X_ENCRYPTION = 6 };

// LogItemType.
enum { L_INFO = 1, L_WARNING = 2, L_ERROR = 3, L_DEBUG = 4 };

// Every bool that crosses the boundary is a 4-byte int (Win32 BOOL).
typedef int32_t BOOL32;

// The two-call buffer protocol: with no buffer, or one smaller than n, *size becomes n and the
// answer is -1; else the n bytes are copied (no terminator) and *size is n.
inline int outBytes(const void* src, size_t n, void* buf, int* size)
{
    if (!size) return E_PARAM;
    if ((!buf && n > 0) || *size < (int)n) { *size = (int)n; return E_SMALL; }
    if (n) memcpy(buf, src, n);
    *size = (int)n;
    return 0;
}
inline int outStr(const std::string& s, void* buf, int* size) { return outBytes(s.data(), s.size(), buf, size); }
template <class T> int outArray(const std::vector<T>& v, T* buf, int* size)
{
    if (!size) return E_PARAM;
    if ((!buf && !v.empty()) || *size < (int)v.size()) { *size = (int)v.size(); return E_SMALL; }
    if (!v.empty()) memcpy(buf, v.data(), v.size() * sizeof(T));
    *size = (int)v.size();
    return 0;
}
template <class T> int outValue(T value, T* out) { if (!out) return E_PARAM; *out = value; return 0; }
// Bytes in, (data, size): NULL data with size 0 clears them.
inline int inBytes(const char* data, int size, std::string& out, bool& given)
{
    if (size < 0 || (!data && size)) return E_PARAM;
    out.assign(data ? data : "", size);
    given = data != nullptr;
    return 0;
}
inline std::string inStr(const char* s) { return s ? std::string(s) : std::string(); }

// Handles are plain pointers to these objects.
#define HANDLE_OF(T, var, h) T* var = static_cast<T*>(h); if (!var) return E_HANDLE
#define LIFECYCLE(Prefix, T) \
    API int Prefix##_Initialize(void** ph) { if (!ph) return E_PARAM; *ph = new T(); return 0; } \
    API int Prefix##_Dispose(void** ph) { if (!ph || !*ph) return E_HANDLE; delete static_cast<T*>(*ph); *ph = nullptr; return 0; }

// Fills the handle hitem (of type T) with element index of v: an index out of range is InvalidParameter.
template <class T> int copyAt(const std::vector<T>& v, int index, void* hitem)
{
    HANDLE_OF(T, item, hitem);
    if (index < 0 || index >= (int)v.size()) return E_PARAM;
    *item = v[index];
    return 0;
}

struct StringArray { std::vector<std::string> v; };

struct DateTime {
    int y = 0, mo = 0, d = 0, h = 0, mi = 0, s = 0;
    bool hasDate = false, hasTime = false;
    std::string str() const;
};
bool parseDateTime(const std::string& text, DateTime& out);
DateTime fromTimestamp(int64_t seconds);
DateTime today();
bool before(const DateTime& a, const DateTime& b);

struct DateTimeArray { std::vector<DateTime> v; };

struct LogItem { int64_t ts = 0; std::string msg; int type = 0; int code = 0; };
struct Log {
    std::vector<LogItem> v;
    void add(int type, int code, const std::string& msg);
};

// Text helpers.
std::string htmlEscape(const std::string& s);
std::string sha256Hex(const std::string& data);
std::string base64Encode(const std::string& data);
bool base64Decode(const std::string& text, std::string& out);
// dump with an indentation text: null or empty gives one line.
std::string dumpIndented(const json& j, const char* indentation);

// The manifest, shared by Manifest, the verify and its fields.
struct ManifestData {
    json j;
    int id = 0, version = 0;
    std::vector<std::string> langs;
};
int parseManifest(const std::string& text, std::shared_ptr<ManifestData>& out);
// NULL picks the first language; one not listed is LanguageNotAvailable.
int pickLanguage(const ManifestData* m, const char* language, std::string& out);
// The text of {lang: text} for lang, else empty with false.
bool localized(const json& texts, const std::string& lang, std::string& out);
int extensionTypeOf(const std::string& typeName);
int enumValue(const char* const* names, int count, const std::string& name, int otherwise);
extern const char* const BIOMETRIC_TYPES[22];

struct Manifest { std::shared_ptr<ManifestData> m; Log log; };
int documentText(const ManifestData* m, const char* key, const char* language, void* buf, int* size);
int fillUserAuthentication(const ManifestData* m, void* h);
int fillBiometricRules(const ManifestData* m, void* h);

struct Extension {
    std::string name;
    std::vector<std::pair<std::string, std::string>> kv;
    int type() const;
    const std::string* get(const std::string& key) const;
};
Extension makeExtension(const std::string& name, const json& def);
// Extension's key exports, which DecryptionArgs serves over the keys it carries.
API int id3BiosealExtension_GetKeys(void* h, void* hkeys);
API int id3BiosealExtension_Get(void* h, const char* key, char* item, int* size);
API int id3BiosealExtension_GetCount(void* h, int* count);
API int id3BiosealExtension_ContainsKey(void* h, const char* key, BOOL32* result);
struct ExtensionList { std::vector<Extension> v; };

// A payload or aux node; the root's members take their type, label and extension from the
// manifest's fields.
struct Field {
    std::string name;
    json value;
    int type = 0;
    json def;  // the manifest's field entry, or null
    bool root = false;
    std::shared_ptr<ManifestData> manifest;
    int tz = 0;
    bool extension(Extension& out) const;
    std::string visibility() const;  // the manifest's `visibility` text, Always when it gives none
};
Field makeField(const std::string& name, const json& value, const json& def, bool root,
                std::shared_ptr<ManifestData> manifest, int tz);
std::vector<Field> children(const Field& f);
std::string fieldText(const Field& f);
int fieldLabel(const Field& f, const char* language, std::string& out);
int fieldValue(const Field& f, const char* language, std::string& out);
typedef std::function<bool(const Extension&)> ExtensionTest;
// Whether the field's extension, or one of its members', passes the test.
bool anyExtension(const Field& f, const ExtensionTest& test);
ExtensionTest biometricTest(int dataType, const char* format);

struct FieldList { std::vector<Field> v; };

struct DecryptionArgs {
    std::string fieldName, input, output;
    bool hasOutput = false;
    Extension keys;
};

// Trust: LOTL and TSL (plain JSON), certificates and the signature checks.
struct TslInfo {
    bool valid = false;
    std::string manifestUrl, crlUrl;
    std::map<std::string, std::string> certs;
};
int lotlFind(const std::string& data, const char* manifestId, const std::string& iac, std::string& url, bool& isTsl);
int tslRead(const std::string& data, TslInfo& out);
typedef struct x509_st X509;
std::shared_ptr<X509> parseCertificate(const std::string& data);
void checkSignature(const std::string& message, const std::string* signature, X509* cert, X509* ca,
                    const std::string* crlData, int result[4], Log& log);
int fillCertificateInformation(const std::shared_ptr<X509>& cert, void* h);

// Downloads through libcurl (file:// and http://localhost work).
int download(const std::string& url, std::string& out);
