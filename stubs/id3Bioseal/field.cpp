// Stand-in for the native id3Bioseal library (see common.h): the payload and aux fields, their
// typed values, labels and extensions, FieldList and DecryptionArgs.
#include "common.h"

enum {
    T_UNKNOWN, T_INTEGER, T_BOOLEAN, T_FLOAT, T_STRING, T_BINARY, T_DATE, T_TIMESTAMP, T_TIME, T_OBJECT,
    T_INTEGER_ARRAY, T_BOOLEAN_ARRAY, T_FLOAT_ARRAY, T_STRING_ARRAY, T_BINARY_ARRAY, T_DATE_ARRAY,
    T_TIMESTAMP_ARRAY, T_OBJECT_ARRAY,
};
static const char* const FIELD_TYPES[] = {
    "Unknown", "Integer", "Boolean", "Float", "String", "Binary", "Date", "Timestamp", "Time", "Object",
    "IntegerArray", "BooleanArray", "FloatArray", "StringArray", "BinaryArray", "DateArray",
    "TimestampArray", "ObjectArray"};
static const char* const VISIBILITIES[] = {"Always", "SignatureValidated", "NotExpired", "UserAuthenticated", "Never"};

static int scalarType(const json& v)
{
    if (v.is_boolean()) return T_BOOLEAN;
    if (v.is_number_integer()) return T_INTEGER;
    if (v.is_number()) return T_FLOAT;
    if (v.is_string()) return T_STRING;
    if (v.is_object()) return T_OBJECT;
    return T_UNKNOWN;
}

static int jsonType(const json& v)
{
    if (!v.is_array()) return scalarType(v);
    int type = v.empty() ? T_STRING : scalarType(v[0]);
    for (auto& e : v)
        if (scalarType(e) == T_FLOAT && type == T_INTEGER) type = T_FLOAT;
    switch (type) {
    case T_INTEGER: return T_INTEGER_ARRAY;
    case T_BOOLEAN: return T_BOOLEAN_ARRAY;
    case T_FLOAT: return T_FLOAT_ARRAY;
    case T_OBJECT: return T_OBJECT_ARRAY;
    default: return T_STRING_ARRAY;
    }
}

Field makeField(const std::string& name, const json& value, const json& def, bool root,
                std::shared_ptr<ManifestData> manifest, int tz)
{
    Field f;
    f.name = name;
    f.value = value;
    f.def = def;
    f.root = root;
    f.manifest = manifest;
    f.tz = tz;
    f.type = jsonType(value);
    if (def.is_object() && def.contains("type") && def["type"].is_string())
        f.type = enumValue(FIELD_TYPES, 18, def["type"].get<std::string>(), f.type);
    return f;
}

static json definitionOf(const Field& parent, const std::string& key)
{
    if (!parent.root || !parent.manifest) return json();
    const json& fields = parent.manifest->j.value("fields", json::object());
    return fields.contains(key) ? fields[key] : json();
}

std::vector<Field> children(const Field& f)
{
    std::vector<Field> r;
    if (f.value.is_object())
        for (auto& item : f.value.items())
            r.push_back(makeField(item.key(), item.value(), definitionOf(f, item.key()), false, f.manifest, f.tz));
    return r;
}

bool Field::extension(Extension& out) const
{
    if (!manifest || !def.is_object() || !def.contains("extension") || !def["extension"].is_string()) return false;
    std::string name = def["extension"].get<std::string>();
    const json& extensions = manifest->j.value("extensions", json::object());
    if (!extensions.contains(name)) return false;
    out = makeExtension(name, extensions[name]);
    return true;
}

std::string Field::visibility() const
{
    if (!def.is_object() || !def.contains("visibility") || !def["visibility"].is_string()) return "Always";
    return def["visibility"].get<std::string>();
}

bool anyExtension(const Field& f, const ExtensionTest& test)
{
    Extension e;
    if (f.extension(e) && test(e)) return true;
    for (auto& c : children(f))
        if (anyExtension(c, test)) return true;
    return false;
}

ExtensionTest biometricTest(int dataType, const char* format)
{
    std::string wanted = dataType >= 0 && dataType < 22 ? BIOMETRIC_TYPES[dataType] : "";
    bool anyFormat = !format;
    std::string fmt = inStr(format);
    return [=](const Extension& e) {
        const std::string* t = e.get("dataType");
        const std::string* f = e.get("format");
        return e.type() == X_BIOMETRIC && t && *t == wanted && (anyFormat || (f && *f == fmt));
    };
}

static bool toDateTime(const json& v, int type, int tz, DateTime& out)
{
    if (type == T_TIMESTAMP || type == T_TIMESTAMP_ARRAY) {
        if (!v.is_number_integer()) return false;
        out = fromTimestamp(v.get<int64_t>() + tz);
        return true;
    }
    return v.is_string() && parseDateTime(v.get<std::string>(), out);
}

std::string fieldText(const Field& f)
{
    DateTime t;
    if (f.value.is_null()) return "";
    if (f.value.is_string()) return f.value.get<std::string>();
    if (f.type == T_TIMESTAMP && toDateTime(f.value, f.type, f.tz, t)) return t.str();
    return f.value.dump();
}

int fieldLabel(const Field& f, const char* language, std::string& out)
{
    std::string lang;
    if (f.manifest) {
        int rc = pickLanguage(f.manifest.get(), language, lang);
        if (rc) return rc;
    }
    if (!f.def.is_object() || !localized(f.def.value("label", json()), lang, out)) out = f.name;
    return 0;
}

int fieldValue(const Field& f, const char* language, std::string& out)
{
    std::string lang;
    if (f.manifest) {
        int rc = pickLanguage(f.manifest.get(), language, lang);
        if (rc) return rc;
    }
    out = fieldText(f);
    json values = f.def.is_object() ? f.def.value("values", json::object()) : json::object();
    std::string shown;
    if (values.is_object() && values.contains(lang) && localized(values[lang], out, shown)) out = shown;
    return 0;
}

// ---- exports -------------------------------------------------------------------------------

LIFECYCLE(id3BiosealField, Field)

API int id3BiosealField_GetFieldType(void* h, int* type) { HANDLE_OF(Field, f, h); return outValue(f->type, type); }
API int id3BiosealField_GetName(void* h, char* name, int* size) { HANDLE_OF(Field, f, h); return outStr(f->name, name, size); }
API int id3BiosealField_GetIsNull(void* h, BOOL32* r) { HANDLE_OF(Field, f, h); return outValue((BOOL32)f->value.is_null(), r); }

// A value that is null answers -2; one of another type, InvalidParameter.
#define TYPED(var, h, test) HANDLE_OF(Field, var, h); if (var->value.is_null()) return E_ABSENT; if (!(test)) return E_PARAM

API int id3BiosealField_GetValueAsInteger(void* h, int64_t* v)
{
    TYPED(f, h, f->type == T_INTEGER && f->value.is_number_integer());
    return outValue(f->value.get<int64_t>(), v);
}

API int id3BiosealField_GetValueAsBoolean(void* h, BOOL32* v)
{
    TYPED(f, h, f->type == T_BOOLEAN && f->value.is_boolean());
    return outValue((BOOL32)f->value.get<bool>(), v);
}

API int id3BiosealField_GetValueAsFloat(void* h, float* v)
{
    TYPED(f, h, f->type == T_FLOAT && f->value.is_number());
    return outValue(f->value.get<float>(), v);
}

API int id3BiosealField_GetValueAsString(void* h, char* v, int* size)
{
    TYPED(f, h, f->type == T_STRING && f->value.is_string());
    return outStr(f->value.get<std::string>(), v, size);
}

API int id3BiosealField_GetValueAsBinary(void* h, char* v, int* size)
{
    std::string bytes;
    TYPED(f, h, f->type == T_BINARY && f->value.is_string() && base64Decode(f->value.get<std::string>(), bytes));
    return outStr(bytes, v, size);
}

static int dateValue(void* h, void* hdate)
{
    DateTime t;
    TYPED(f, h, (f->type == T_DATE || f->type == T_TIME || f->type == T_TIMESTAMP) && toDateTime(f->value, f->type, f->tz, t));
    HANDLE_OF(DateTime, out, hdate);
    *out = t;
    return 0;
}
API int id3BiosealField_GetValueAsDate(void* h, void* hdate) { return dateValue(h, hdate); }
API int id3BiosealField_GetValueAsTime(void* h, void* hdate) { return dateValue(h, hdate); }
API int id3BiosealField_GetValueAsDateTime(void* h, void* hdate) { return dateValue(h, hdate); }

API int id3BiosealField_GetValueAsTimestamp(void* h, int64_t* v)
{
    TYPED(f, h, f->type == T_TIMESTAMP && f->value.is_number_integer());
    return outValue(f->value.get<int64_t>(), v);
}

template <class T> static int arrayValue(void* h, int type, bool (json::*test)() const noexcept, T* buf, int* size)
{
    TYPED(f, h, f->type == type && f->value.is_array());
    std::vector<T> v;
    for (auto& e : f->value) {
        if (!(e.*test)()) return E_PARAM;
        v.push_back(e.get<T>());
    }
    return outArray(v, buf, size);
}

API int id3BiosealField_GetValueAsIntegerArray(void* h, int64_t* v, int* size) { return arrayValue<int64_t>(h, T_INTEGER_ARRAY, &json::is_number_integer, v, size); }
API int id3BiosealField_GetValueAsFloatArray(void* h, float* v, int* size) { return arrayValue<float>(h, T_FLOAT_ARRAY, &json::is_number, v, size); }
API int id3BiosealField_GetValueAsTimestampArray(void* h, int64_t* v, int* size) { return arrayValue<int64_t>(h, T_TIMESTAMP_ARRAY, &json::is_number_integer, v, size); }

API int id3BiosealField_GetValueAsBooleanArray(void* h, BOOL32* v, int* size)
{
    TYPED(f, h, f->type == T_BOOLEAN_ARRAY && f->value.is_array());
    std::vector<BOOL32> r;
    for (auto& e : f->value) {
        if (!e.is_boolean()) return E_PARAM;
        r.push_back(e.get<bool>());
    }
    return outArray(r, v, size);
}

API int id3BiosealField_GetValueAsStringArray(void* h, void* harray)
{
    TYPED(f, h, f->type == T_STRING_ARRAY && f->value.is_array());
    HANDLE_OF(StringArray, a, harray);
    a->v.clear();
    for (auto& e : f->value) a->v.push_back(e.is_string() ? e.get<std::string>() : e.dump());
    return 0;
}

API int id3BiosealField_GetValueAsDateTimeArray(void* h, void* harray)
{
    TYPED(f, h, (f->type == T_DATE_ARRAY || f->type == T_TIMESTAMP_ARRAY) && f->value.is_array());
    HANDLE_OF(DateTimeArray, a, harray);
    std::vector<DateTime> v;
    for (auto& e : f->value) {
        DateTime t;
        if (!toDateTime(e, f->type, f->tz, t)) return E_PARAM;
        v.push_back(t);
    }
    a->v = v;
    return 0;
}

API int id3BiosealField_GetObjectAtIndex(void* h, int index, void* hitem)
{
    TYPED(f, h, f->type == T_OBJECT_ARRAY && f->value.is_array() && index >= 0 && index < (int)f->value.size());
    HANDLE_OF(Field, item, hitem);
    *item = makeField(f->name + "[" + std::to_string(index) + "]", f->value[index], json(), false, f->manifest, f->tz);
    return 0;
}

API int id3BiosealField_GetBinaryAtIndex(void* h, int index, char* buf, int* size)
{
    std::string bytes;
    TYPED(f, h, f->type == T_BINARY_ARRAY && f->value.is_array() && index >= 0 && index < (int)f->value.size() &&
                    f->value[index].is_string() && base64Decode(f->value[index].get<std::string>(), bytes));
    return outStr(bytes, buf, size);
}

API int id3BiosealField_GetCount(void* h, int* count)
{
    HANDLE_OF(Field, f, h);
    return outValue(f->value.is_object() || f->value.is_array() ? (int)f->value.size() : 0, count);
}

API int id3BiosealField_GetKeys(void* h, void* hkeys)
{
    HANDLE_OF(Field, f, h);
    HANDLE_OF(StringArray, keys, hkeys);
    keys->v.clear();
    if (f->value.is_object())
        for (auto& item : f->value.items()) keys->v.push_back(item.key());
    return 0;
}

API int id3BiosealField_Get(void* h, const char* key, void* hitem)
{
    HANDLE_OF(Field, f, h);
    HANDLE_OF(Field, item, hitem);
    if (!key) return E_PARAM;
    if (!f->value.is_object() || !f->value.contains(key)) return E_ABSENT;
    *item = makeField(key, f->value[key], definitionOf(*f, key), false, f->manifest, f->tz);
    return 0;
}

API int id3BiosealField_ContainsKey(void* h, const char* key, BOOL32* result)
{
    HANDLE_OF(Field, f, h);
    return outValue((BOOL32)(key && f->value.is_object() && f->value.contains(key)), result);
}

API int id3BiosealField_SetTimeZoneOffset(void* h, int offset) { HANDLE_OF(Field, f, h); f->tz = offset; return 0; }

API int id3BiosealField_GetVisibilityCondition(void* h, int* v)
{
    HANDLE_OF(Field, f, h);
    return outValue(enumValue(VISIBILITIES, 5, f->visibility(), 0), v);
}

API int id3BiosealField_GetLocalizedLabel(void* h, const char* language, char* label, int* size)
{
    HANDLE_OF(Field, f, h);
    std::string text;
    int rc = fieldLabel(*f, language, text);
    return rc ? rc : outStr(text, label, size);
}

API int id3BiosealField_GetLocalizedValue(void* h, const char* language, char* value, int* size)
{
    HANDLE_OF(Field, f, h);
    std::string text;
    int rc = fieldValue(*f, language, text);
    return rc ? rc : outStr(text, value, size);
}

API int id3BiosealField_GetExtensionType(void* h, int* type)
{
    HANDLE_OF(Field, f, h);
    Extension e;
    return outValue(f->extension(e) ? e.type() : 0, type);
}

API int id3BiosealField_GetFieldExtension(void* h, void* hext)
{
    HANDLE_OF(Field, f, h);
    HANDLE_OF(Extension, out, hext);
    return f->extension(*out) ? 0 : E_ABSENT;
}

API int id3BiosealField_ContainsExtension(void* h, int type, BOOL32* r)
{
    HANDLE_OF(Field, f, h);
    return outValue((BOOL32)anyExtension(*f, [=](const Extension& e) { return e.type() == type; }), r);
}

API int id3BiosealField_ContainsExtensionByName(void* h, const char* name, BOOL32* r)
{
    HANDLE_OF(Field, f, h);
    std::string wanted = inStr(name);
    return outValue((BOOL32)anyExtension(*f, [=](const Extension& e) { return e.name == wanted; }), r);
}

API int id3BiosealField_GetContainsBiometrics(void* h, BOOL32* r)
{
    HANDLE_OF(Field, f, h);
    return outValue((BOOL32)anyExtension(*f, [](const Extension& e) { return e.type() == X_BIOMETRIC; }), r);
}

API int id3BiosealField_ContainsBiometricData(void* h, int dataType, const char* format, BOOL32* r)
{
    HANDLE_OF(Field, f, h);
    return outValue((BOOL32)anyExtension(*f, biometricTest(dataType, format)), r);
}

// ---- FieldList, DecryptionArgs ---------------------------------------------------------------

LIFECYCLE(id3BiosealFieldList, FieldList)

API int id3BiosealFieldList_Get(void* h, int index, void* hitem)
{
    HANDLE_OF(FieldList, l, h);
    return copyAt<Field>(l->v, index, hitem);
}

API int id3BiosealFieldList_GetCount(void* h, int* count) { HANDLE_OF(FieldList, l, h); return outValue((int)l->v.size(), count); }
API int id3BiosealFieldList_Clear(void* h) { HANDLE_OF(FieldList, l, h); l->v.clear(); return 0; }

LIFECYCLE(id3BiosealDecryptionArgs, DecryptionArgs)

API int id3BiosealDecryptionArgs_GetFieldName(void* h, char* name, int* size) { HANDLE_OF(DecryptionArgs, a, h); return outStr(a->fieldName, name, size); }
API int id3BiosealDecryptionArgs_GetInputData(void* h, char* data, int* size) { HANDLE_OF(DecryptionArgs, a, h); return outStr(a->input, data, size); }
API int id3BiosealDecryptionArgs_GetOutputData(void* h, char* data, int* size) { HANDLE_OF(DecryptionArgs, a, h); return outStr(a->output, data, size); }

API int id3BiosealDecryptionArgs_SetOutputData(void* h, const char* data, int size)
{
    HANDLE_OF(DecryptionArgs, a, h);
    return inBytes(data, size, a->output, a->hasOutput);
}

API int id3BiosealDecryptionArgs_GetKeys(void* h, void* hkeys) { HANDLE_OF(DecryptionArgs, a, h); return id3BiosealExtension_GetKeys(&a->keys, hkeys); }
API int id3BiosealDecryptionArgs_Get(void* h, const char* key, char* item, int* size) { HANDLE_OF(DecryptionArgs, a, h); return id3BiosealExtension_Get(&a->keys, key, item, size); }
API int id3BiosealDecryptionArgs_GetCount(void* h, int* count) { HANDLE_OF(DecryptionArgs, a, h); return id3BiosealExtension_GetCount(&a->keys, count); }
API int id3BiosealDecryptionArgs_ContainsKey(void* h, const char* key, BOOL32* r) { HANDLE_OF(DecryptionArgs, a, h); return id3BiosealExtension_ContainsKey(&a->keys, key, r); }
