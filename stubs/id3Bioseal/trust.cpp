// Stand-in for the native id3Bioseal library (see common.h): the signature and certificate
// checks with OpenSSL, CertificateInformation and its extensions, and the LOTL/TSL reader (plain
// JSON, laid out in README.md) that serves both Lotl and the verify.
#include "common.h"
#include <openssl/bio.h>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include <openssl/x509.h>
#include <openssl/x509v3.h>

// ---- LOTL and TSL ----------------------------------------------------------------------------

int lotlFind(const std::string& data, const char* manifestId, const std::string& iac, std::string& url, bool& isTsl)
{
    json j = json::parse(data, nullptr, false);
    if (!j.is_object() || !j.contains("lotl") || !j["lotl"].is_array()) return E_LOTL;
    long long id = 0;
    if (manifestId) {
        char* end = nullptr;
        id = strtoll(manifestId, &end, 10);
        if (!*manifestId || *end) return E_PARAM;
    }
    for (auto& entry : j["lotl"]) {
        if (!entry.is_object() || entry.value("iac", json()) != iac || !entry.contains("url") || !entry["url"].is_string()) continue;
        json ids = entry.value("manifestIds", json());
        if (manifestId && ids.is_array() && std::find(ids.begin(), ids.end(), json(id)) == ids.end()) continue;
        url = entry["url"].get<std::string>();
        isTsl = entry.value("tsl", json(false)) == json(true);
        return 0;
    }
    return E_NOTFOUND;
}

int tslRead(const std::string& data, TslInfo& out)
{
    json j = json::parse(data, nullptr, false);
    if (!j.is_object() || !j.contains("tsl") || !j["tsl"].is_object()) return E_TSL;
    const json& t = j["tsl"];
    TslInfo r;
    if (t.contains("manifestUrl") && t["manifestUrl"].is_string()) r.manifestUrl = t["manifestUrl"].get<std::string>();
    if (t.contains("crlUrl") && t["crlUrl"].is_string()) r.crlUrl = t["crlUrl"].get<std::string>();
    if (t.contains("certificates") && t["certificates"].is_object())
        for (auto& item : t["certificates"].items())
            if (item.value().is_string()) r.certs[item.key()] = item.value().get<std::string>();
    r.valid = true;
    out = r;
    return 0;
}

struct Lotl { Log log; bool isTsl = false; };

LIFECYCLE(id3BiosealLotl, Lotl)

API int id3BiosealLotl_GetLog(void* h, void* hlog)
{
    HANDLE_OF(Lotl, l, h);
    HANDLE_OF(Log, log, hlog);
    *log = l->log;
    return 0;
}

API int id3BiosealLotl_GetIsTsl(void* h, BOOL32* r) { HANDLE_OF(Lotl, l, h); return outValue((BOOL32)l->isTsl, r); }

API int id3BiosealLotl_GetUrl(void* h, const char* data, int dataSize, const char* manifestId, const char* iac, char* url, int* size)
{
    HANDLE_OF(Lotl, l, h);
    if (!data || dataSize < 0 || !iac) return E_PARAM;
    std::string found;
    bool isTsl = false;
    int rc = lotlFind(std::string(data, dataSize), manifestId, iac, found, isTsl);
    if (!rc) rc = outStr(found, url, size);
    if (rc == E_SMALL) return rc;
    if (rc) {
        l->log.add(L_ERROR, rc, std::string("No LOTL entry for ") + iac);
    } else {
        l->isTsl = isTsl;
        l->log.add(L_INFO, 0, std::string("LOTL entry for ") + iac + ": " + found);
    }
    return rc;
}

API int id3BiosealLotl_GetManifestUrl(void* h, const char* data, int dataSize, char* url, int* size)
{
    HANDLE_OF(Lotl, l, h);
    if (!data || dataSize < 0) return E_PARAM;
    TslInfo tsl;
    int rc = tslRead(std::string(data, dataSize), tsl);
    if (!rc) rc = outStr(tsl.manifestUrl, url, size);
    if (rc == E_SMALL) return rc;
    if (rc) l->log.add(L_ERROR, rc, "The TSL is not valid TSL JSON");
    else l->log.add(L_INFO, 0, "TSL manifest URL: " + tsl.manifestUrl);
    return rc;
}

// ---- certificates and checks -------------------------------------------------------------------

std::shared_ptr<X509> parseCertificate(const std::string& data)
{
    BIO* bio = BIO_new_mem_buf(data.data(), (int)data.size());
    X509* cert = PEM_read_bio_X509(bio, nullptr, nullptr, nullptr);
    BIO_free(bio);
    if (!cert) {
        const unsigned char* p = reinterpret_cast<const unsigned char*>(data.data());
        cert = d2i_X509(nullptr, &p, (long)data.size());
    }
    return cert ? std::shared_ptr<X509>(cert, X509_free) : nullptr;
}

static X509_CRL* parseCrl(const std::string& data)
{
    BIO* bio = BIO_new_mem_buf(data.data(), (int)data.size());
    X509_CRL* crl = PEM_read_bio_X509_CRL(bio, nullptr, nullptr, nullptr);
    BIO_free(bio);
    if (!crl) {
        const unsigned char* p = reinterpret_cast<const unsigned char*>(data.data());
        crl = d2i_X509_CRL(nullptr, &p, (long)data.size());
    }
    return crl;
}

static bool withinValidity(X509* c)
{
    return X509_cmp_current_time(X509_get0_notBefore(c)) < 0 && X509_cmp_current_time(X509_get0_notAfter(c)) > 0;
}

static bool verifySignature(const std::string& message, const std::string& signature, EVP_PKEY* key)
{
    EVP_MD_CTX* ctx = EVP_MD_CTX_new();
    bool ok = EVP_DigestVerifyInit(ctx, nullptr, EVP_sha256(), nullptr, key) == 1 &&
              EVP_DigestVerify(ctx, reinterpret_cast<const unsigned char*>(signature.data()), signature.size(),
                               reinterpret_cast<const unsigned char*>(message.data()), message.size()) == 1;
    EVP_MD_CTX_free(ctx);
    return ok;
}

// Fills result[0..3]: the signature, the CA certificate, the chain and the usage.
void checkSignature(const std::string& message, const std::string* signature, X509* cert, X509* ca,
                    const std::string* crlData, int result[4], Log& log)
{
    if (!signature) {
        result[0] = 0;
        log.add(L_ERROR, E_NO_SIGNATURE, "The seal holds no signature");
    } else {
        result[0] = verifySignature(message, *signature, X509_get0_pubkey(cert));
        if (result[0]) log.add(L_INFO, 0, "Seal signature verified");
        else log.add(L_ERROR, E_SIGNATURE, "The seal signature does not verify");
    }

    result[1] = X509_verify(ca, X509_get0_pubkey(ca)) == 1 && withinValidity(ca);
    if (result[1]) log.add(L_INFO, 0, "CA certificate verified");
    else log.add(L_ERROR, E_CHAIN, "The CA certificate is not self-signed or not valid now");

    result[2] = 1;
    if (X509_verify(cert, X509_get0_pubkey(ca)) != 1) {
        result[2] = 0;
        log.add(L_ERROR, E_CHAIN, "The signing certificate is not signed by the CA");
    }
    if (!withinValidity(cert)) {
        result[2] = 0;
        log.add(L_ERROR, E_CERT_EXPIRED, "The signing certificate is not valid now");
    }
    if (crlData) {
        X509_CRL* crl = parseCrl(*crlData);
        X509_REVOKED* revoked = nullptr;
        if (!crl || X509_CRL_verify(crl, X509_get0_pubkey(ca)) != 1) {
            result[2] = 0;
            log.add(L_ERROR, E_CHAIN, "The CRL is unreadable or not signed by the CA");
        } else if (X509_CRL_get0_by_serial(crl, &revoked, X509_get0_serialNumber(cert)) == 1) {
            result[2] = 0;
            log.add(L_ERROR, E_CHAIN, "The signing certificate is revoked");
        }
        X509_CRL_free(crl);
    }
    if (result[2]) log.add(L_INFO, 0, "Certification chain verified");

    result[3] = !(X509_get_extension_flags(cert) & EXFLAG_KUSAGE) || (X509_get_key_usage(cert) & KU_DIGITAL_SIGNATURE);
    if (result[3]) log.add(L_INFO, 0, "Signing certificate usage authorized");
    else log.add(L_ERROR, E_USAGE, "The signing certificate has no digitalSignature key usage");
}

// ---- CertificateInformation, CertificateExtension(List) ----------------------------------------

struct CertificateInformation { std::shared_ptr<X509> cert; };
struct CertificateExtension { std::string oid, value; bool critical = false; };
struct CertificateExtensionList { std::vector<CertificateExtension> v; };

int fillCertificateInformation(const std::shared_ptr<X509>& cert, void* h)
{
    HANDLE_OF(CertificateInformation, ci, h);
    if (!cert) return E_NEED_VERIFY;
    ci->cert = cert;
    return 0;
}

LIFECYCLE(id3BiosealCertificateInformation, CertificateInformation)

#define CERT(var, h) HANDLE_OF(CertificateInformation, info, h); if (!info->cert) return E_NEED_VERIFY; X509* var = info->cert.get()

static std::string nameEntry(X509_NAME* name, int nid)
{
    int i = X509_NAME_get_index_by_NID(name, nid, -1);
    if (i < 0) return "";
    unsigned char* utf8 = nullptr;
    int n = ASN1_STRING_to_UTF8(&utf8, X509_NAME_ENTRY_get_data(X509_NAME_get_entry(name, i)));
    std::string r = n > 0 ? std::string(reinterpret_cast<char*>(utf8), n) : "";
    OPENSSL_free(utf8);
    return r;
}

static std::string nameText(X509_NAME* name)
{
    BIO* bio = BIO_new(BIO_s_mem());
    X509_NAME_print_ex(bio, name, 0, XN_FLAG_RFC2253);
    char* p = nullptr;
    long n = BIO_get_mem_data(bio, &p);
    std::string r(p, n);
    BIO_free(bio);
    return r;
}

#define NAME_GETTER(Name, which, nid) \
    API int id3BiosealCertificateInformation_Get##Name(void* h, char* buf, int* size) { CERT(c, h); return outStr(nameEntry(which(c), nid), buf, size); }
NAME_GETTER(IssuerCommonName, X509_get_issuer_name, NID_commonName)
NAME_GETTER(IssuerOrganization, X509_get_issuer_name, NID_organizationName)
NAME_GETTER(IssuerCountry, X509_get_issuer_name, NID_countryName)
NAME_GETTER(IssuerOrganizationalUnit, X509_get_issuer_name, NID_organizationalUnitName)
NAME_GETTER(SubjectCommonName, X509_get_subject_name, NID_commonName)
NAME_GETTER(SubjectOrganization, X509_get_subject_name, NID_organizationName)
NAME_GETTER(SubjectCountry, X509_get_subject_name, NID_countryName)
NAME_GETTER(SubjectOrganizationalUnit, X509_get_subject_name, NID_organizationalUnitName)

API int id3BiosealCertificateInformation_GetIssuerDistinguishedName(void* h, char* buf, int* size) { CERT(c, h); return outStr(nameText(X509_get_issuer_name(c)), buf, size); }
API int id3BiosealCertificateInformation_GetSubjectDistinguishedName(void* h, char* buf, int* size) { CERT(c, h); return outStr(nameText(X509_get_subject_name(c)), buf, size); }

static int timeValue(const ASN1_TIME* t, void* hdate)
{
    HANDLE_OF(DateTime, out, hdate);
    struct tm tm;
    if (ASN1_TIME_to_tm(t, &tm) != 1) return E_INTERNAL;
    *out = fromTimestamp(timegm(&tm));
    return 0;
}
API int id3BiosealCertificateInformation_GetNotBefore(void* h, void* hdate) { CERT(c, h); return timeValue(X509_get0_notBefore(c), hdate); }
API int id3BiosealCertificateInformation_GetNotAfter(void* h, void* hdate) { CERT(c, h); return timeValue(X509_get0_notAfter(c), hdate); }

static std::string serialBytes(X509* c)
{
    const ASN1_INTEGER* s = X509_get0_serialNumber(c);
    return std::string(reinterpret_cast<const char*>(ASN1_STRING_get0_data(s)), ASN1_STRING_length(s));
}

API int id3BiosealCertificateInformation_GetSerialNumber(void* h, char* buf, int* size) { CERT(c, h); return outStr(serialBytes(c), buf, size); }

API int id3BiosealCertificateInformation_GetSerialNumberString(void* h, char* buf, int* size)
{
    CERT(c, h);
    static const char* hex = "0123456789ABCDEF";
    std::string r;
    for (unsigned char b : serialBytes(c)) { r += hex[b >> 4]; r += hex[b & 15]; }
    return outStr(r, buf, size);
}

template <class T> static std::string der(int (*encode)(const T*, unsigned char**), const T* object)
{
    unsigned char* p = nullptr;
    int n = encode(object, &p);
    std::string r = n > 0 ? std::string(reinterpret_cast<char*>(p), n) : "";
    OPENSSL_free(p);
    return r;
}

API int id3BiosealCertificateInformation_GetData(void* h, char* buf, int* size) { CERT(c, h); return outStr(der(i2d_X509, c), buf, size); }
API int id3BiosealCertificateInformation_GetPublicKey(void* h, char* buf, int* size) { CERT(c, h); return outStr(der(i2d_PUBKEY, X509_get0_pubkey(c)), buf, size); }
API int id3BiosealCertificateInformation_GetVersion(void* h, int* v) { CERT(c, h); return outValue((int)X509_get_version(c) + 1, v); }

API int id3BiosealCertificateInformation_GetSignatureAlgorithm(void* h, char* buf, int* size)
{
    CERT(c, h);
    return outStr(OBJ_nid2ln(X509_get_signature_nid(c)), buf, size);
}

API int id3BiosealCertificateInformation_GetKeyUsage(void* h, void* harray)
{
    CERT(c, h);
    HANDLE_OF(StringArray, a, harray);
    static const std::pair<uint32_t, const char*> names[] = {
        {KU_DIGITAL_SIGNATURE, "digitalSignature"}, {KU_NON_REPUDIATION, "nonRepudiation"},
        {KU_KEY_ENCIPHERMENT, "keyEncipherment"}, {KU_DATA_ENCIPHERMENT, "dataEncipherment"},
        {KU_KEY_AGREEMENT, "keyAgreement"}, {KU_KEY_CERT_SIGN, "keyCertSign"}, {KU_CRL_SIGN, "cRLSign"},
        {KU_ENCIPHER_ONLY, "encipherOnly"}, {KU_DECIPHER_ONLY, "decipherOnly"}};
    a->v.clear();
    if (X509_get_extension_flags(c) & EXFLAG_KUSAGE)
        for (auto& n : names)
            if (X509_get_key_usage(c) & n.first) a->v.push_back(n.second);
    return 0;
}

static std::string oidText(const ASN1_OBJECT* o)
{
    char buf[128];
    OBJ_obj2txt(buf, sizeof buf, o, 1);
    return buf;
}

API int id3BiosealCertificateInformation_GetPolicies(void* h, void* harray)
{
    CERT(c, h);
    HANDLE_OF(StringArray, a, harray);
    a->v.clear();
    auto* policies = static_cast<CERTIFICATEPOLICIES*>(X509_get_ext_d2i(c, NID_certificate_policies, nullptr, nullptr));
    for (int i = 0; policies && i < sk_POLICYINFO_num(policies); i++)
        a->v.push_back(oidText(sk_POLICYINFO_value(policies, i)->policyid));
    CERTIFICATEPOLICIES_free(policies);
    return 0;
}

API int id3BiosealCertificateInformation_GetCertificateExtensionList(void* h, void* hlist)
{
    CERT(c, h);
    HANDLE_OF(CertificateExtensionList, l, hlist);
    l->v.clear();
    for (int i = 0; i < X509_get_ext_count(c); i++) {
        X509_EXTENSION* e = X509_get_ext(c, i);
        ASN1_OCTET_STRING* data = X509_EXTENSION_get_data(e);
        l->v.push_back({oidText(X509_EXTENSION_get_object(e)),
                        std::string(reinterpret_cast<const char*>(ASN1_STRING_get0_data(data)), ASN1_STRING_length(data)),
                        X509_EXTENSION_get_critical(e) != 0});
    }
    return 0;
}

LIFECYCLE(id3BiosealCertificateExtension, CertificateExtension)
API int id3BiosealCertificateExtension_GetOid(void* h, char* buf, int* size) { HANDLE_OF(CertificateExtension, e, h); return outStr(e->oid, buf, size); }
API int id3BiosealCertificateExtension_GetValue(void* h, char* buf, int* size) { HANDLE_OF(CertificateExtension, e, h); return outStr(e->value, buf, size); }
API int id3BiosealCertificateExtension_GetCritical(void* h, BOOL32* r) { HANDLE_OF(CertificateExtension, e, h); return outValue((BOOL32)e->critical, r); }

LIFECYCLE(id3BiosealCertificateExtensionList, CertificateExtensionList)
API int id3BiosealCertificateExtensionList_GetCount(void* h, int* count) { HANDLE_OF(CertificateExtensionList, l, h); return outValue((int)l->v.size(), count); }

API int id3BiosealCertificateExtensionList_Get(void* h, int index, void* hitem)
{
    HANDLE_OF(CertificateExtensionList, l, h);
    return copyAt<CertificateExtension>(l->v, index, hitem);
}
