// Stand-in for the native id3Bioseal library (see common.h): the seal (`[PREFIX ":"] BASE32` of
// `MESSAGE 0x1F SIGNATURE`, MESSAGE plain JSON, laid out in README.md), its verify, the
// resources and their callback, the downloads, and the views.
#include "common.h"
#include <curl/curl.h>
#include <zlib.h>

typedef int (*Callback)(void* context, void* args);

struct VerificationResult {
    int32_t chain, governance, lotl, tsl, manifest, notExpired, signature, ca, usage;
};

struct ResourceCallbackArgs {
    std::string uri, name, output;
    int type = 0;
    bool requiresUpdate = false, hasOutput = false;
    std::map<std::string, std::string>* cache = nullptr;
};

enum { R_MANIFEST = 1, R_CERTIFICATE = 2, R_TSL = 3, R_CRL = 4, R_LOTL = 5 };
enum { V_ALWAYS, V_SIGNATURE, V_NOT_EXPIRED, V_USER, V_NEVER };

struct Bioseal {
    // settings
    bool verifiesSignature = true, verifiesGovernance = false, verifiesCrl = false;
    bool hasLotlUrl = false, hasTslUrl = false, hasManifestUrl = false;
    std::string lotlUrl, tslUrl, manifestUrl, tslManifestUrl;
    Callback resourceCallback = nullptr, decryptionCallback = nullptr;
    void *resourceContext = nullptr, *decryptionContext = nullptr;
    int tz = 0;
    std::map<std::string, std::string> cache;
    // the last verify
    bool decoded = false, hasPrefix = false;
    std::string prefix, data, message;
    json msg, payload;
    VerificationResult result{};
    std::shared_ptr<ManifestData> manifest;
    std::shared_ptr<X509> cert;
    Log log;
    std::string html;
};

// ---- downloads -------------------------------------------------------------------------------

static size_t append(char* p, size_t size, size_t n, void* out)
{
    static_cast<std::string*>(out)->append(p, size * n);
    return size * n;
}

int download(const std::string& url, std::string& out)
{
    CURL* curl = curl_easy_init();
    if (!curl) return E_INTERNAL;
    std::string body;
    curl_easy_setopt(curl, CURLOPT_URL, url.c_str());
    curl_easy_setopt(curl, CURLOPT_WRITEFUNCTION, append);
    curl_easy_setopt(curl, CURLOPT_WRITEDATA, &body);
    curl_easy_setopt(curl, CURLOPT_FAILONERROR, 1L);
    curl_easy_setopt(curl, CURLOPT_NOSIGNAL, 1L);
    curl_easy_setopt(curl, CURLOPT_FOLLOWLOCATION, 1L);
    curl_easy_setopt(curl, CURLOPT_TIMEOUT, 30L);
    CURLcode rc = curl_easy_perform(curl);
    curl_easy_cleanup(curl);
    if (rc != CURLE_OK) return E_DOWNLOAD;
    out = body;
    return 0;
}

static int cachedDownload(std::map<std::string, std::string>* cache, const std::string& url, std::string& out)
{
    if (url.empty()) return E_NOTFOUND;
    if (cache && cache->count(url)) { out = (*cache)[url]; return 0; }
    int rc = download(url, out);
    if (!rc && cache) (*cache)[url] = out;
    return rc;
}

// ---- ResourceCallbackArgs --------------------------------------------------------------------

LIFECYCLE(id3BiosealResourceCallbackArgs, ResourceCallbackArgs)

API int id3BiosealResourceCallbackArgs_GetUri(void* h, char* buf, int* size) { HANDLE_OF(ResourceCallbackArgs, a, h); return outStr(a->uri, buf, size); }
API int id3BiosealResourceCallbackArgs_GetResourceName(void* h, char* buf, int* size) { HANDLE_OF(ResourceCallbackArgs, a, h); return outStr(a->name, buf, size); }
API int id3BiosealResourceCallbackArgs_GetResourceType(void* h, int* t) { HANDLE_OF(ResourceCallbackArgs, a, h); return outValue(a->type, t); }
API int id3BiosealResourceCallbackArgs_GetRequiresUpdate(void* h, BOOL32* r) { HANDLE_OF(ResourceCallbackArgs, a, h); return outValue((BOOL32)a->requiresUpdate, r); }
API int id3BiosealResourceCallbackArgs_GetOutputData(void* h, char* buf, int* size) { HANDLE_OF(ResourceCallbackArgs, a, h); return outStr(a->output, buf, size); }

API int id3BiosealResourceCallbackArgs_SetOutputData(void* h, const char* data, int size)
{
    HANDLE_OF(ResourceCallbackArgs, a, h);
    return inBytes(data, size, a->output, a->hasOutput);
}

API int id3BiosealResourceCallbackArgs_Download(void* h)
{
    HANDLE_OF(ResourceCallbackArgs, a, h);
    int rc = cachedDownload(a->cache, a->uri, a->output);
    if (!rc) a->hasOutput = true;
    return rc;
}

API int id3BiosealResourceCallbackArgs_DownloadStringFile(void* h, const char* url, char* buf, int* size)
{
    HANDLE_OF(ResourceCallbackArgs, a, h);
    if (!url) return E_PARAM;
    std::string text;
    int rc = cachedDownload(a->cache, url, text);
    return rc ? rc : outStr(text, buf, size);
}

API int id3BiosealResourceCallbackArgs_ComputeSha256(void* h, char* buf, int* size)
{
    HANDLE_OF(ResourceCallbackArgs, a, h);
    return outStr(sha256Hex(a->output), buf, size);
}

API int id3Bioseal_ComputeSha256(const char* data, int dataSize, char* buf, int* size)
{
    if (dataSize < 0 || (!data && dataSize)) return E_PARAM;
    return outStr(sha256Hex(std::string(data ? data : "", dataSize)), buf, size);
}

// ---- the verify ------------------------------------------------------------------------------

static bool base32Decode(const std::string& text, std::string& out)
{
    std::string r;
    unsigned buffer = 0;
    int bits = 0;
    size_t padding = text.find('=');
    if (padding != std::string::npos && text.find_first_not_of('=', padding) != std::string::npos) return false;
    for (char c : text) {
        if (c == '=') break;
        int v;
        if (c >= 'A' && c <= 'Z') v = c - 'A';
        else if (c >= 'a' && c <= 'z') v = c - 'a';
        else if (c >= '2' && c <= '7') v = c - '2' + 26;
        else return false;
        buffer = (buffer << 5) | v;
        bits += 5;
        if (bits >= 8) {
            bits -= 8;
            r += (char)((buffer >> bits) & 0xFF);
        }
    }
    out = r;
    return !r.empty();
}

static std::string headerString(const json& msg, const char* key)
{
    if (!msg.contains(key)) return "";
    return msg[key].is_string() ? msg[key].get<std::string>() : msg[key].dump();
}

// Asks for a resource: through the callback when set, else (or when it gives no data) by download.
static int fetch(Bioseal* b, int type, const std::string& name, const std::string& uri, std::string& out)
{
    static const char* types[] = {"", "manifest", "certificate", "TSL", "CRL", "LOTL"};
    ResourceCallbackArgs a;
    a.uri = uri;
    a.name = name;
    a.type = type;
    a.requiresUpdate = type == R_CRL;
    a.cache = &b->cache;
    b->log.add(L_DEBUG, 0, std::string("Resource requested: ") + types[type] + " " + name + " at '" + uri + "'");
    if (b->resourceCallback) {
        int rc = b->resourceCallback(b->resourceContext, &a);
        if (rc) {
            b->log.add(L_ERROR, rc, std::string("The resource callback failed for the ") + types[type] + " " + name);
            return rc;
        }
        if (a.hasOutput) { out = a.output; return 0; }
    }
    int rc = cachedDownload(&b->cache, uri, out);
    if (rc) b->log.add(L_ERROR, rc, std::string("Could not obtain the ") + types[type] + " " + name);
    return rc;
}

static bool inflateBytes(const std::string& in, std::string& out)
{
    z_stream z{};
    if (inflateInit(&z) != Z_OK) return false;
    z.next_in = reinterpret_cast<Bytef*>(const_cast<char*>(in.data()));
    z.avail_in = (uInt)in.size();
    std::string r;
    char chunk[16384];
    int rc;
    do {
        z.next_out = reinterpret_cast<Bytef*>(chunk);
        z.avail_out = sizeof chunk;
        rc = inflate(&z, Z_NO_FLUSH);
        r.append(chunk, sizeof chunk - z.avail_out);
    } while (rc == Z_OK);
    inflateEnd(&z);
    out = r;
    return rc == Z_STREAM_END;
}

// The plaintext of a compressed or encrypted field, read as its declared type.
static json readAs(const Field& f, const std::string& bytes, bool& ok)
{
    ok = true;
    if (f.type == 5 /* Binary */) return base64Encode(bytes);
    json v = json::parse(bytes, nullptr, false);
    ok = !v.is_discarded();
    return ok ? v : json();
}

static void processExtensions(Bioseal* b)
{
    Field root = makeField("payload", b->payload, json(), true, b->manifest, b->tz);
    for (auto& f : children(root)) {
        Extension e;
        if (!f.extension(e) || (e.type() != X_COMPRESSION && e.type() != X_ENCRYPTION)) continue;
        std::string bytes, plain;
        bool ok = f.value.is_string() && base64Decode(f.value.get<std::string>(), bytes);
        json value;
        if (e.type() == X_COMPRESSION) {
            ok = ok && inflateBytes(bytes, plain);
            if (ok) value = readAs(f, plain, ok);
            if (!ok) b->log.add(L_ERROR, E_DECODING, "The compressed field " + f.name + " could not be read");
        } else {
            DecryptionArgs a;
            a.fieldName = f.name;
            a.input = bytes;
            a.keys = e;
            int rc = ok && b->decryptionCallback ? b->decryptionCallback(b->decryptionContext, &a) : E_DECRYPTION;
            ok = !rc && a.hasOutput;
            if (ok) value = readAs(f, a.output, ok);
            if (!ok) b->log.add(L_ERROR, E_DECRYPTION, "The encrypted field " + f.name + " could not be decrypted");
        }
        b->payload[f.name] = ok ? value : json();
    }
}

static int governance(Bioseal* b, const std::string& iac, TslInfo& tsl)
{
    std::string url, data;
    std::string id = std::to_string(b->msg["manifestId"].get<int>());
    if (b->hasLotlUrl) {
        std::string next = b->lotlUrl;
        for (int depth = 0; depth < 8 && url.empty(); depth++) {
            int rc = fetch(b, R_LOTL, iac, next, data);
            bool isTsl = false;
            if (!rc) rc = lotlFind(data, id.c_str(), iac, next, isTsl);
            if (rc == E_NOTFOUND) {
                b->log.add(L_ERROR, rc, "The LOTL has no entry for " + iac);
                break;
            }
            if (rc) return rc;
            if (isTsl) url = next;
        }
        b->result.lotl = !url.empty();
    } else if (b->hasTslUrl) {
        url = b->tslUrl;
    }
    if (url.empty()) return 0;
    b->tslUrl = url;
    b->hasTslUrl = true;
    int rc = fetch(b, R_TSL, iac, url, data);
    if (!rc) rc = tslRead(data, tsl);
    if (rc) return rc;
    b->result.tsl = 1;
    b->tslManifestUrl = tsl.manifestUrl;
    b->log.add(L_INFO, 0, "TSL read from " + url);
    return 0;
}

// Forgets the last verify; the settings stay.
static void forget(Bioseal* b)
{
    b->decoded = false;
    b->log.v.clear();
    b->cert.reset();
    b->manifest.reset();
    b->html.clear();
}

static int verify(Bioseal* b, std::string text)
{
    forget(b);
    b->result = {-1, -1, -1, -1, -1, -1, -1, -1, -1};
    while (!text.empty() && isspace((unsigned char)text.back())) text.pop_back();

    size_t colon = text.find(':');
    b->hasPrefix = colon != std::string::npos;
    b->prefix = b->hasPrefix ? text.substr(0, colon) : "";
    if (!base32Decode(b->hasPrefix ? text.substr(colon + 1) : text, b->data)) {
        b->log.add(L_ERROR, E_DECODING, "The seal is not base32");
        return E_DECODING;
    }
    size_t sep = b->data.find('\x1F');
    b->message = b->data.substr(0, sep);
    std::string signature = sep == std::string::npos ? "" : b->data.substr(sep + 1);
    json& m = b->msg = json::parse(b->message, nullptr, false);
    DateTime expires, unused;
    if (!m.is_object() || !m.contains("format") || !m["format"].is_number_integer() || !m.contains("manifestId") ||
        !m["manifestId"].is_number_integer() || !m.contains("payload") || !m["payload"].is_object() ||
        (m.contains("expires") && !parseDateTime(headerString(m, "expires"), expires)) ||
        (m.contains("issued") && !parseDateTime(headerString(m, "issued"), unused)) ||
        (m.contains("signed") && !parseDateTime(headerString(m, "signed"), unused))) {
        b->log.add(L_ERROR, E_DECODING, "The seal's message is not valid");
        return E_DECODING;
    }
    int format = m["format"].get<int>();
    if (format < 1 || format > 3) {
        b->log.add(L_ERROR, E_UNSUPPORTED, "Unsupported seal format " + std::to_string(format));
        return E_UNSUPPORTED;
    }
    std::string iac = headerString(m, "iac");
    if (b->hasPrefix && (!m.contains("iac") || b->prefix.compare(0, iac.size(), iac) != 0)) {
        b->log.add(L_ERROR, E_WRONG_PREFIX, "The prefix '" + b->prefix + "' does not start with the IAC");
        return E_WRONG_PREFIX;
    }
    b->payload = m["payload"];
    b->log.add(L_INFO, 0, "Seal decoded");

    b->result.notExpired = !(m.contains("expires") && before(expires, today()));
    if (!b->result.notExpired) b->log.add(L_ERROR, E_EXPIRED, "The seal expired on " + expires.str());

    TslInfo tsl;
    if (b->verifiesGovernance) {
        b->result.lotl = b->result.tsl = b->result.manifest = b->result.governance = 0;
        int rc = governance(b, iac, tsl);
        if (rc) return rc;
    }

    int manifestId = m["manifestId"].get<int>();
    std::string manifestUri = b->hasManifestUrl ? b->manifestUrl : b->tslManifestUrl, data;
    int rc = fetch(b, R_MANIFEST, std::to_string(manifestId), manifestUri, data);
    if (rc) return rc;
    if (parseManifest(data, b->manifest) || b->manifest->id != manifestId) {
        b->manifest.reset();
        b->log.add(L_ERROR, E_MANIFEST, "The manifest is not valid, or not the seal's");
        return E_MANIFEST;
    }
    b->log.add(L_INFO, 0, "Manifest " + std::to_string(manifestId) + " loaded");
    if (b->verifiesGovernance) {
        b->result.manifest = tsl.valid && !tsl.manifestUrl.empty() && manifestUri == tsl.manifestUrl;
        b->result.governance = b->result.lotl && b->result.tsl && b->result.manifest;
    }

    if (b->verifiesSignature) {
        std::string certData, caData, crlData;
        std::string certId = headerString(m, "certificateId"), caRef = headerString(m, "caReference");
        if ((rc = fetch(b, R_CERTIFICATE, certId, tsl.certs.count(certId) ? tsl.certs[certId] : "", certData)) ||
            (rc = fetch(b, R_CERTIFICATE, caRef, tsl.certs.count(caRef) ? tsl.certs[caRef] : "", caData)) ||
            (b->verifiesCrl && (rc = fetch(b, R_CRL, iac, tsl.crlUrl, crlData))))
            return rc;
        std::shared_ptr<X509> cert = parseCertificate(certData), ca = parseCertificate(caData);
        if (!cert || !ca) {
            b->log.add(L_ERROR, E_FORMAT, "A certificate is neither PEM nor DER");
            return E_FORMAT;
        }
        int checks[4];
        checkSignature(b->message, sep == std::string::npos ? nullptr : &signature, cert.get(), ca.get(),
                       b->verifiesCrl ? &crlData : nullptr, checks, b->log);
        b->result.signature = checks[0];
        b->result.ca = checks[1];
        b->result.chain = checks[2];
        b->result.usage = checks[3];
        b->cert = cert;
    }

    processExtensions(b);
    b->decoded = true;
    b->log.add(L_INFO, 0, "Verification done");
    return 0;
}

// ---- exports: lifecycle, settings, verify ------------------------------------------------------

LIFECYCLE(id3Bioseal, Bioseal)

API int id3Bioseal_VerifyFromString(void* h, const char* text, VerificationResult* result)
{
    HANDLE_OF(Bioseal, b, h);
    if (!text || !result) return E_PARAM;
    int rc = verify(b, text);
    if (!rc) *result = b->result;
    return rc;
}

API int id3Bioseal_VerifyFromBuffer(void* h, const char* data, int size, VerificationResult* result)
{
    HANDLE_OF(Bioseal, b, h);
    if (!data || size <= 0 || !result) return E_PARAM;
    int rc = verify(b, std::string(data, size));
    if (!rc) *result = b->result;
    return rc;
}

API int id3Bioseal_Clear(void* h)
{
    HANDLE_OF(Bioseal, b, h);
    forget(b);
    return 0;
}

API int id3Bioseal_ClearDownloadCache(void* h) { HANDLE_OF(Bioseal, b, h); b->cache.clear(); return 0; }
API int id3Bioseal_SetTimeZoneOffset(void* h, int offset) { HANDLE_OF(Bioseal, b, h); b->tz = offset; return 0; }

API int id3Bioseal_SetExternalResourceCallback(void* h, Callback cb, void* context)
{
    HANDLE_OF(Bioseal, b, h);
    b->resourceCallback = cb;
    b->resourceContext = context;
    return 0;
}

API int id3Bioseal_SetDecryptionCallback(void* h, Callback cb, void* context)
{
    HANDLE_OF(Bioseal, b, h);
    b->decryptionCallback = cb;
    b->decryptionContext = context;
    return 0;
}

#define FLAG(Name, member) \
    API int id3Bioseal_Get##Name(void* h, BOOL32* v) { HANDLE_OF(Bioseal, b, h); return outValue((BOOL32)b->member, v); } \
    API int id3Bioseal_Set##Name(void* h, BOOL32 v) { HANDLE_OF(Bioseal, b, h); b->member = v != 0; return 0; }
FLAG(VerifiesSignature, verifiesSignature)
FLAG(VerifiesGovernance, verifiesGovernance)
FLAG(VerifiesCrlUpdates, verifiesCrl)

#define URL(Name, has, member) \
    API int id3Bioseal_Get##Name(void* h, char* buf, int* size) { HANDLE_OF(Bioseal, b, h); return b->has ? outStr(b->member, buf, size) : E_ABSENT; } \
    API int id3Bioseal_Set##Name(void* h, const char* url) { HANDLE_OF(Bioseal, b, h); b->has = url != nullptr; b->member = inStr(url); return 0; }
URL(LotlUrl, hasLotlUrl, lotlUrl)
URL(TslUrl, hasTslUrl, tslUrl)

API int id3Bioseal_GetManifestUrl(void* h, char* buf, int* size)
{
    HANDLE_OF(Bioseal, b, h);
    return outStr(b->hasManifestUrl ? b->manifestUrl : b->tslManifestUrl, buf, size);
}

API int id3Bioseal_SetManifestUrl(void* h, const char* url)
{
    HANDLE_OF(Bioseal, b, h);
    b->hasManifestUrl = url != nullptr;
    b->manifestUrl = inStr(url);
    return 0;
}

API int id3Bioseal_GetLog(void* h, void* hlog)
{
    HANDLE_OF(Bioseal, b, h);
    HANDLE_OF(Log, log, hlog);
    *log = b->log;
    return 0;
}

API int id3Bioseal_GetCertificateInformation(void* h, void* hinfo)
{
    HANDLE_OF(Bioseal, b, h);
    return fillCertificateInformation(b->cert, hinfo);
}

// ---- exports: the decoded seal ----------------------------------------------------------------

#define DECODED(var, h) HANDLE_OF(Bioseal, var, h); if (!var->decoded) return E_NOT_DECODED

API int id3Bioseal_GetVerificationResult(void* h, VerificationResult* r) { DECODED(b, h); return outValue(b->result, r); }
API int id3Bioseal_GetFormat(void* h, int* f) { DECODED(b, h); return outValue(b->msg["format"].get<int>(), f); }

API int id3Bioseal_GetExtendedFormat(void* h, int* f)
{
    DECODED(b, h);
    int format = b->msg["format"].get<int>();
    if (b->hasPrefix && format == 3) format = 4;
    else if (b->hasPrefix && format == 2) format = 5;
    return outValue(format, f);
}

API int id3Bioseal_GetHeaderVersion(void* h, int* v)
{
    DECODED(b, h);
    return outValue(b->msg.contains("version") && b->msg["version"].is_number_integer() ? b->msg["version"].get<int>() : 0, v);
}

API int id3Bioseal_GetManifestId(void* h, int* id) { DECODED(b, h); return outValue(b->msg["manifestId"].get<int>(), id); }
API int id3Bioseal_GetHasPrefix(void* h, BOOL32* v) { DECODED(b, h); return outValue((BOOL32)b->hasPrefix, v); }
API int id3Bioseal_GetPrefix(void* h, char* buf, int* size) { DECODED(b, h); return b->hasPrefix ? outStr(b->prefix, buf, size) : E_ABSENT; }
API int id3Bioseal_GetData(void* h, char* buf, int* size) { DECODED(b, h); return outStr(b->data, buf, size); }

static int header(void* h, const char* key, char* buf, int* size)
{
    DECODED(b, h);
    return b->msg.contains(key) ? outStr(headerString(b->msg, key), buf, size) : E_ABSENT;
}
API int id3Bioseal_GetIssuingAgencyCode(void* h, char* buf, int* size) { return header(h, "iac", buf, size); }
API int id3Bioseal_GetDocumentIssuingCountry(void* h, char* buf, int* size) { return header(h, "country", buf, size); }
API int id3Bioseal_GetDocumentType(void* h, char* buf, int* size) { return header(h, "documentType", buf, size); }
API int id3Bioseal_GetDocumentScope(void* h, char* buf, int* size) { return header(h, "documentScope", buf, size); }
API int id3Bioseal_GetCertificateAuthorityReference(void* h, char* buf, int* size) { return header(h, "caReference", buf, size); }
API int id3Bioseal_GetCertificateIdentifier(void* h, char* buf, int* size) { return header(h, "certificateId", buf, size); }

static int date(void* h, const char* key, void* hdate)
{
    DECODED(b, h);
    HANDLE_OF(DateTime, t, hdate);
    if (!b->msg.contains(key)) return E_ABSENT;
    return parseDateTime(headerString(b->msg, key), *t) ? 0 : E_DECODING;
}
API int id3Bioseal_GetDocumentIssuingDate(void* h, void* hdate) { return date(h, "issued", hdate); }
API int id3Bioseal_GetSignatureDate(void* h, void* hdate) { return date(h, "signed", hdate); }
API int id3Bioseal_GetExpirationDate(void* h, void* hdate) { return date(h, "expires", hdate); }

static Field payloadField(const Bioseal* b) { return makeField("payload", b->payload, json(), true, b->manifest, b->tz); }

API int id3Bioseal_GetPayload(void* h, void* hfield)
{
    DECODED(b, h);
    HANDLE_OF(Field, f, hfield);
    *f = payloadField(b);
    return 0;
}

API int id3Bioseal_GetContainsAuxData(void* h, BOOL32* v) { DECODED(b, h); return outValue((BOOL32)(b->msg.contains("aux") && b->msg["aux"].is_object()), v); }

API int id3Bioseal_GetAuxData(void* h, void* hfield)
{
    DECODED(b, h);
    HANDLE_OF(Field, f, hfield);
    if (!b->msg.contains("aux") || !b->msg["aux"].is_object()) return E_ABSENT;
    *f = makeField("aux", b->msg["aux"], json(), false, b->manifest, b->tz);
    return 0;
}

API int id3Bioseal_GetManifest(void* h, void* hmanifest)
{
    DECODED(b, h);
    HANDLE_OF(Manifest, m, hmanifest);
    m->m = b->manifest;
    return 0;
}

API int id3Bioseal_GetUserAuthentication(void* h, void* hauth) { DECODED(b, h); return fillUserAuthentication(b->manifest.get(), hauth); }
API int id3Bioseal_GetBiometricVerificationRules(void* h, void* hrules) { DECODED(b, h); return fillBiometricRules(b->manifest.get(), hrules); }

// ---- exports: extensions over the payload's fields -----------------------------------------------

static int contains(void* h, const ExtensionTest& test, BOOL32* v)
{
    DECODED(b, h);
    return outValue((BOOL32)anyExtension(payloadField(b), test), v);
}
static ExtensionTest ofType(int type) { return [=](const Extension& e) { return e.type() == type; }; }
API int id3Bioseal_GetContainsImages(void* h, BOOL32* v) { return contains(h, ofType(X_IMAGE), v); }
API int id3Bioseal_GetContainsPortraits(void* h, BOOL32* v) { return contains(h, ofType(X_PORTRAIT), v); }
API int id3Bioseal_GetContainsBiometrics(void* h, BOOL32* v) { return contains(h, ofType(X_BIOMETRIC), v); }
API int id3Bioseal_GetContainsFaceTemplates(void* h, BOOL32* v) { return contains(h, biometricTest(3, nullptr), v); }
API int id3Bioseal_GetContainsFingerTemplates(void* h, BOOL32* v) { return contains(h, biometricTest(5, nullptr), v); }
API int id3Bioseal_GetContainsExtensions(void* h, BOOL32* v) { return contains(h, [](const Extension&) { return true; }, v); }

static int find(void* h, const ExtensionTest& test, void* hlist)
{
    DECODED(b, h);
    HANDLE_OF(FieldList, l, hlist);
    l->v.clear();
    for (auto& f : children(payloadField(b))) {
        Extension e;
        if (f.extension(e) && test(e)) l->v.push_back(f);
    }
    return 0;
}
API int id3Bioseal_FindFieldsByExtension(void* h, int type, void* hlist) { return find(h, ofType(type), hlist); }

API int id3Bioseal_FindFieldsByExtensionName(void* h, const char* name, void* hlist)
{
    if (!name) return E_PARAM;
    std::string wanted = name;
    return find(h, [=](const Extension& e) { return e.name == wanted; }, hlist);
}

API int id3Bioseal_FindBiometrics(void* h, int dataType, const char* format, void* hlist)
{
    return find(h, biometricTest(dataType, format), hlist);
}

// ---- exports: views -----------------------------------------------------------------------------

API int id3Bioseal_GetSupportedLanguages(void* h, void* hlangs)
{
    DECODED(b, h);
    HANDLE_OF(StringArray, langs, hlangs);
    langs->v = b->manifest->langs;
    return 0;
}

API int id3Bioseal_GetDocumentName(void* h, const char* language, char* buf, int* size)
{
    DECODED(b, h);
    return documentText(b->manifest.get(), "documentName", language, buf, size);
}

API int id3Bioseal_GetDocumentDescription(void* h, const char* language, char* buf, int* size)
{
    DECODED(b, h);
    return documentText(b->manifest.get(), "documentDescription", language, buf, size);
}

API int id3Bioseal_GetHtmlView(void* h, char* buf, int* size) { HANDLE_OF(Bioseal, b, h); return outStr(b->html, buf, size); }

static bool visible(const Bioseal* b, const Field& f, bool userAuthenticated)
{
    std::string v = f.visibility();
    if (v == "SignatureValidated") return b->result.signature == 1;
    if (v == "NotExpired") return b->result.notExpired == 1;
    if (v == "UserAuthenticated") return userAuthenticated;
    return v != "Never";
}

API int id3Bioseal_BuildHtmlView(void* h, const char* language, BOOL32 userAuthenticated)
{
    DECODED(b, h);
    std::string lang, title;
    int rc = pickLanguage(b->manifest.get(), language, lang);
    if (rc) return rc;
    localized(b->manifest->j.value("documentName", json()), lang, title);
    std::string html = "<!DOCTYPE html>\n<html lang=\"" + htmlEscape(lang) + "\">\n<head><meta charset=\"utf-8\"><title>" +
                       htmlEscape(title) + "</title></head>\n<body>\n<h1>" + htmlEscape(title) + "</h1>\n<table>\n";
    for (auto& f : children(payloadField(b))) {
        if (!visible(b, f, userAuthenticated)) continue;
        std::string label, value;
        fieldLabel(f, lang.empty() ? nullptr : lang.c_str(), label);
        Extension e;
        if (f.extension(e) && (e.type() == X_IMAGE || e.type() == X_PORTRAIT) && f.value.is_string()) {
            const std::string* format = e.get("format");
            value = "<img src=\"data:image/" + htmlEscape(format ? *format : "png") + ";base64," + htmlEscape(f.value.get<std::string>()) + "\">";
        } else {
            fieldValue(f, lang.empty() ? nullptr : lang.c_str(), value);
            value = htmlEscape(value);
        }
        html += "<tr><th>" + htmlEscape(label) + "</th><td>" + value + "</td></tr>\n";
    }
    b->html = html + "</table>\n</body>\n</html>\n";
    return 0;
}

API int id3Bioseal_BuildVdsAsJson(void* h, const char* indentation, char* buf, int* size)
{
    DECODED(b, h);
    json header = json::object(), vds;
    for (auto& item : b->msg.items())
        if (item.key() != "payload" && item.key() != "aux") header[item.key()] = item.value();
    vds["header"] = header;
    vds["payload"] = b->payload;
    if (b->msg.contains("aux")) vds["aux"] = b->msg["aux"];
    return outStr(dumpIndented(vds, indentation), buf, size);
}

API int id3Bioseal_BuildVdsAsXml(void* h, const char* language, char* buf, int* size)
{
    DECODED(b, h);
    std::string lang;
    int rc = pickLanguage(b->manifest.get(), language, lang);
    if (rc) return rc;
    std::string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<vds>\n<header>\n";
    for (auto& item : b->msg.items())
        if (item.key() != "payload" && item.key() != "aux")
            xml += "<" + item.key() + ">" + htmlEscape(headerString(b->msg, item.key().c_str())) + "</" + item.key() + ">\n";
    xml += "</header>\n<payload>\n";
    for (auto& f : children(payloadField(b))) {
        std::string label, value;
        fieldLabel(f, lang.empty() ? nullptr : lang.c_str(), label);
        fieldValue(f, lang.empty() ? nullptr : lang.c_str(), value);
        xml += "<field name=\"" + htmlEscape(f.name) + "\" label=\"" + htmlEscape(label) + "\">" + htmlEscape(value) + "</field>\n";
    }
    xml += "</payload>\n</vds>\n";
    return outStr(xml, buf, size);
}
