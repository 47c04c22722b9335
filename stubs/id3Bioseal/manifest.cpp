// Stand-in for the native id3Bioseal library (see common.h): the manifest (plain JSON, laid out in
// README.md), its extensions, user authentication and biometric verification rules.
#include "common.h"
#include <fstream>
#include <sstream>

const char* const BIOMETRIC_TYPES[22] = {
    "Undefined", "NoInformationGiven", "MultipleBiometricsUsed", "FacialFeatures", "Voice",
    "Fingerprint", "Iris", "Retina", "HandGeometry", "SignatureDynamics", "KeystrokeDynamics",
    "LipMovement", "ThermalFaceImage", "ThermalHandImage", "Gait", "BodyOdor", "Dna", "EarShape",
    "FingerGeometry", "PalmPrint", "VeinPattern", "FootPrint"};

int enumValue(const char* const* names, int count, const std::string& name, int otherwise)
{
    for (int i = 0; i < count; i++)
        if (name == names[i]) return i;
    return otherwise;
}

int extensionTypeOf(const std::string& typeName)
{
    static const char* const names[] = {"None", "Unknown", "Image", "Portrait", "Biometric", "Compression", "Encryption"};
    int t = enumValue(names, 7, typeName, 1);
    return t == 0 ? 1 : t;
}

int parseManifest(const std::string& text, std::shared_ptr<ManifestData>& out)
{
    auto m = std::make_shared<ManifestData>();
    m->j = json::parse(text, nullptr, false);
    try {
    if (!m->j.is_object() || !m->j.contains("manifestId") || !m->j["manifestId"].is_number_integer()) return E_MANIFEST;
    m->id = m->j["manifestId"].get<int>();
    m->version = m->j.value("manifestVersion", 0);
    for (auto& l : m->j.value("languages", json::array()))
        if (l.is_string()) m->langs.push_back(l.get<std::string>());
    for (const char* key : {"fields", "extensions"})
        if (m->j.contains(key) && !m->j[key].is_object()) return E_MANIFEST;
    } catch (const json::exception&) {
        return E_MANIFEST;
    }
    out = m;
    return 0;
}

int pickLanguage(const ManifestData* m, const char* language, std::string& out)
{
    if (!language) {
        out = m && !m->langs.empty() ? m->langs[0] : std::string();
        return 0;
    }
    if (m)
        for (auto& l : m->langs)
            if (l == language) { out = l; return 0; }
    return E_LANGUAGE;
}

bool localized(const json& texts, const std::string& lang, std::string& out)
{
    if (!texts.is_object() || !texts.contains(lang) || !texts[lang].is_string()) return false;
    out = texts[lang].get<std::string>();
    return true;
}

// ---- Extension, ExtensionList ---------------------------------------------------------------

int Extension::type() const
{
    const std::string* t = get("type");
    return extensionTypeOf(t ? *t : std::string());
}

const std::string* Extension::get(const std::string& key) const
{
    for (auto& p : kv)
        if (p.first == key) return &p.second;
    return nullptr;
}

Extension makeExtension(const std::string& name, const json& def)
{
    Extension e;
    e.name = name;
    if (def.is_object())
        for (auto& item : def.items())
            e.kv.emplace_back(item.key(), item.value().is_string() ? item.value().get<std::string>() : item.value().dump());
    return e;
}

static std::vector<Extension> extensionsOf(const ManifestData& m)
{
    std::vector<Extension> r;
    if (m.j.contains("extensions"))
        for (auto& item : m.j["extensions"].items()) r.push_back(makeExtension(item.key(), item.value()));
    return r;
}

LIFECYCLE(id3BiosealExtension, Extension)

API int id3BiosealExtension_GetName(void* h, char* name, int* size) { HANDLE_OF(Extension, e, h); return outStr(e->name, name, size); }

API int id3BiosealExtension_GetKeys(void* h, void* hkeys)
{
    HANDLE_OF(Extension, e, h);
    HANDLE_OF(StringArray, keys, hkeys);
    keys->v.clear();
    for (auto& p : e->kv) keys->v.push_back(p.first);
    return 0;
}

API int id3BiosealExtension_Get(void* h, const char* key, char* item, int* size)
{
    HANDLE_OF(Extension, e, h);
    const std::string* value = e->get(inStr(key));
    return value ? outStr(*value, item, size) : E_ABSENT;
}

API int id3BiosealExtension_GetCount(void* h, int* count) { HANDLE_OF(Extension, e, h); return outValue((int)e->kv.size(), count); }

API int id3BiosealExtension_ContainsKey(void* h, const char* key, BOOL32* result)
{
    HANDLE_OF(Extension, e, h);
    return outValue((BOOL32)(e->get(inStr(key)) != nullptr), result);
}

LIFECYCLE(id3BiosealExtensionList, ExtensionList)

static const Extension* findExtension(const ExtensionList* l, const char* name)
{
    for (auto& e : l->v)
        if (name && e.name == name) return &e;
    return nullptr;
}

API int id3BiosealExtensionList_GetKeys(void* h, void* hkeys)
{
    HANDLE_OF(ExtensionList, l, h);
    HANDLE_OF(StringArray, keys, hkeys);
    keys->v.clear();
    for (auto& e : l->v) keys->v.push_back(e.name);
    return 0;
}

API int id3BiosealExtensionList_Get(void* h, const char* key, void* hitem)
{
    HANDLE_OF(ExtensionList, l, h);
    HANDLE_OF(Extension, item, hitem);
    const Extension* e = findExtension(l, key);
    if (!e) return E_ABSENT;
    *item = *e;
    return 0;
}

API int id3BiosealExtensionList_GetCount(void* h, int* count) { HANDLE_OF(ExtensionList, l, h); return outValue((int)l->v.size(), count); }

API int id3BiosealExtensionList_ContainsKey(void* h, const char* key, BOOL32* result)
{
    HANDLE_OF(ExtensionList, l, h);
    return outValue((BOOL32)(findExtension(l, key) != nullptr), result);
}

API int id3BiosealExtensionList_Clear(void* h) { HANDLE_OF(ExtensionList, l, h); l->v.clear(); return 0; }

// ---- Manifest ------------------------------------------------------------------------------

LIFECYCLE(id3BiosealManifest, Manifest)

static int load(Manifest* m, const std::string& text)
{
    int rc = parseManifest(text, m->m);
    if (rc) m->log.add(L_ERROR, rc, "The manifest is not valid manifest JSON");
    else m->log.add(L_INFO, 0, "Manifest " + std::to_string(m->m->id) + " loaded");
    return rc;
}

API int id3BiosealManifest_Load(void* h, const char* data, int size)
{
    HANDLE_OF(Manifest, m, h);
    if (!data || size < 0) return E_PARAM;
    return load(m, std::string(data, size));
}

API int id3BiosealManifest_LoadFromString(void* h, const char* data)
{
    HANDLE_OF(Manifest, m, h);
    if (!data) return E_PARAM;
    return load(m, data);
}

API int id3BiosealManifest_LoadFromFile(void* h, const char* path)
{
    HANDLE_OF(Manifest, m, h);
    if (!path) return E_PARAM;
    std::ifstream in(path, std::ios::binary);
    if (!in) {
        m->log.add(L_ERROR, E_NOTFOUND, std::string("Manifest file not found: ") + path);
        return E_NOTFOUND;
    }
    std::stringstream text;
    text << in.rdbuf();
    return load(m, text.str());
}

#define LOADED_MANIFEST(var, h) HANDLE_OF(Manifest, var, h); if (!var->m) return E_ABSENT

API int id3BiosealManifest_GetManifestId(void* h, int* id) { LOADED_MANIFEST(m, h); return outValue(m->m->id, id); }
API int id3BiosealManifest_GetManifestVersion(void* h, int* v) { LOADED_MANIFEST(m, h); return outValue(m->m->version, v); }

API int id3BiosealManifest_GetSupportedLanguages(void* h, void* hlangs)
{
    LOADED_MANIFEST(m, h);
    HANDLE_OF(StringArray, langs, hlangs);
    langs->v = m->m->langs;
    return 0;
}

API int id3BiosealManifest_GetExtensionList(void* h, void* hlist)
{
    LOADED_MANIFEST(m, h);
    HANDLE_OF(ExtensionList, list, hlist);
    list->v = extensionsOf(*m->m);
    return 0;
}

API int id3BiosealManifest_GetLog(void* h, void* hlog)
{
    HANDLE_OF(Manifest, m, h);
    HANDLE_OF(Log, log, hlog);
    *log = m->log;
    return 0;
}

API int id3BiosealManifest_SetLog(void* h, void* hlog)
{
    HANDLE_OF(Manifest, m, h);
    HANDLE_OF(Log, log, hlog);
    m->log = *log;
    return 0;
}

// A manifest's localized document text; shared with Bioseal's getters.
int documentText(const ManifestData* m, const char* key, const char* language, void* buf, int* size)
{
    std::string lang, text;
    int rc = pickLanguage(m, language, lang);
    if (rc) return rc;
    if (!localized(m->j.value(key, json()), lang, text)) return E_ABSENT;
    return outStr(text, buf, size);
}

API int id3BiosealManifest_GetDocumentName(void* h, const char* language, char* name, int* size)
{
    LOADED_MANIFEST(m, h);
    return documentText(m->m.get(), "documentName", language, name, size);
}

API int id3BiosealManifest_GetDocumentDescription(void* h, const char* language, char* text, int* size)
{
    LOADED_MANIFEST(m, h);
    return documentText(m->m.get(), "documentDescription", language, text, size);
}

// ---- UserAuthentication, BiometricVerificationRules ------------------------------------------

struct UserAuthentication { int method = 0; std::string fieldName, hashAlgorithm; };
struct BiometricVerificationRule { int dataType = 0, count = 0, threshold = 0; };
struct BiometricVerificationRules { bool verifyAll = false; std::vector<BiometricVerificationRule> v; };

int fillUserAuthentication(const ManifestData* m, void* h)
{
    HANDLE_OF(UserAuthentication, u, h);
    static const char* const methods[] = {"Undefined", "Password", "Biometrics"};
    try {
        json a = m ? m->j.value("userAuthentication", json::object()) : json::object();
        u->method = enumValue(methods, 3, a.value("method", ""), 0);
        u->fieldName = a.value("passwordFieldName", "");
        u->hashAlgorithm = a.value("passwordHashAlgorithm", "");
    } catch (const json::exception&) {
        return E_MANIFEST;
    }
    return 0;
}

int fillBiometricRules(const ManifestData* m, void* h)
{
    HANDLE_OF(BiometricVerificationRules, r, h);
    r->v.clear();
    try {
        json b = m ? m->j.value("biometricVerificationRules", json::object()) : json::object();
        r->verifyAll = b.value("verifyAll", false);
        for (auto& rule : b.value("rules", json::array()))
            r->v.push_back({enumValue(BIOMETRIC_TYPES, 22, rule.value("dataType", ""), 0), rule.value("count", 0), rule.value("threshold", 0)});
    } catch (const json::exception&) {
        return E_MANIFEST;
    }
    return 0;
}

LIFECYCLE(id3BiosealUserAuthentication, UserAuthentication)
API int id3BiosealUserAuthentication_GetMethod(void* h, int* method) { HANDLE_OF(UserAuthentication, u, h); return outValue(u->method, method); }
API int id3BiosealUserAuthentication_GetPasswordFieldName(void* h, char* name, int* size) { HANDLE_OF(UserAuthentication, u, h); return outStr(u->fieldName, name, size); }
API int id3BiosealUserAuthentication_GetPasswordHashAlgorithm(void* h, char* name, int* size) { HANDLE_OF(UserAuthentication, u, h); return outStr(u->hashAlgorithm, name, size); }

LIFECYCLE(id3BiosealBiometricVerificationRule, BiometricVerificationRule)
API int id3BiosealBiometricVerificationRule_GetDataType(void* h, int* t) { HANDLE_OF(BiometricVerificationRule, r, h); return outValue(r->dataType, t); }
API int id3BiosealBiometricVerificationRule_GetCount(void* h, int* c) { HANDLE_OF(BiometricVerificationRule, r, h); return outValue(r->count, c); }
API int id3BiosealBiometricVerificationRule_GetThreshold(void* h, int* t) { HANDLE_OF(BiometricVerificationRule, r, h); return outValue(r->threshold, t); }

LIFECYCLE(id3BiosealBiometricVerificationRules, BiometricVerificationRules)
API int id3BiosealBiometricVerificationRules_GetVerifyAll(void* h, BOOL32* v) { HANDLE_OF(BiometricVerificationRules, r, h); return outValue((BOOL32)r->verifyAll, v); }
API int id3BiosealBiometricVerificationRules_GetCount(void* h, int* c) { HANDLE_OF(BiometricVerificationRules, r, h); return outValue((int)r->v.size(), c); }

API int id3BiosealBiometricVerificationRules_Get(void* h, int index, void* hitem)
{
    HANDLE_OF(BiometricVerificationRules, r, h);
    return copyAt<BiometricVerificationRule>(r->v, index, hitem);
}
