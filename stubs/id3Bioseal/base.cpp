// Stand-in for the native id3Bioseal library (see common.h): the library version, StringArray,
// DateTime, DateTimeArray, Log and LogItem, and the text helpers the other parts share.
#include "common.h"
#include <chrono>
#include <cstdio>
#include <openssl/evp.h>
#include <openssl/sha.h>

// ---- helpers -------------------------------------------------------------------------------

std::string htmlEscape(const std::string& s)
{
    std::string r;
    for (char c : s) {
        switch (c) {
        case '<': r += "&lt;"; break;
        case '>': r += "&gt;"; break;
        case '&': r += "&amp;"; break;
        case '"': r += "&quot;"; break;
        case '\'': r += "&#39;"; break;
        default: r += c;
        }
    }
    return r;
}

std::string sha256Hex(const std::string& data)
{
    unsigned char md[SHA256_DIGEST_LENGTH];
    SHA256(reinterpret_cast<const unsigned char*>(data.data()), data.size(), md);
    static const char* hex = "0123456789abcdef";
    std::string r;
    for (unsigned char c : md) { r += hex[c >> 4]; r += hex[c & 15]; }
    return r;
}

std::string base64Encode(const std::string& data)
{
    std::string r(4 * ((data.size() + 2) / 3), '\0');
    int n = EVP_EncodeBlock(reinterpret_cast<unsigned char*>(&r[0]), reinterpret_cast<const unsigned char*>(data.data()), (int)data.size());
    r.resize(n);
    return r;
}

bool base64Decode(const std::string& text, std::string& out)
{
    if (text.size() % 4) return false;
    std::string r(text.size() / 4 * 3, '\0');
    int n = EVP_DecodeBlock(reinterpret_cast<unsigned char*>(&r[0]), reinterpret_cast<const unsigned char*>(text.data()), (int)text.size());
    if (n < 0) return false;
    if (!text.empty() && text[text.size() - 1] == '=') n--;
    if (text.size() > 1 && text[text.size() - 2] == '=') n--;
    r.resize(n);
    out = r;
    return true;
}

std::string dumpIndented(const json& j, const char* indentation)
{
    // Text that isn't UTF-8 (a log item quoting its input) is dumped with U+FFFD in its place.
    if (!indentation || !*indentation) return j.dump(-1, ' ', false, json::error_handler_t::replace);
    // Strings never hold a raw tab (JSON escapes it), so leading tabs are the indentation.
    std::string text = j.dump(1, '\t', false, json::error_handler_t::replace), r;
    size_t i = 0;
    while (i < text.size()) {
        size_t tabs = 0;
        while (i + tabs < text.size() && text[i + tabs] == '\t') tabs++;
        for (size_t t = 0; t < tabs; t++) r += indentation;
        i += tabs;
        size_t end = text.find('\n', i);
        if (end == std::string::npos) end = text.size() - 1;
        r.append(text, i, end - i + 1);
        i = end + 1;
    }
    return r;
}

// ---- DateTime ------------------------------------------------------------------------------

std::string DateTime::str() const
{
    char b[32];
    if (hasDate && hasTime) snprintf(b, sizeof b, "%04d-%02d-%02dT%02d:%02d:%02d", y, mo, d, h, mi, s);
    else if (hasDate) snprintf(b, sizeof b, "%04d-%02d-%02d", y, mo, d);
    else if (hasTime) snprintf(b, sizeof b, "%02d:%02d:%02d", h, mi, s);
    else b[0] = 0;
    return b;
}

bool parseDateTime(const std::string& text, DateTime& out)
{
    DateTime t;
    char tail = 0;
    if (text.size() == 8 && sscanf(text.c_str(), "%2d:%2d:%2d%c", &t.h, &t.mi, &t.s, &tail) == 3) {
        t.hasTime = true;
    } else if (text.size() == 10 && sscanf(text.c_str(), "%4d-%2d-%2d%c", &t.y, &t.mo, &t.d, &tail) == 3) {
        t.hasDate = true;
    } else if (text.size() == 19 && sscanf(text.c_str(), "%4d-%2d-%2dT%2d:%2d:%2d%c", &t.y, &t.mo, &t.d, &t.h, &t.mi, &t.s, &tail) == 6) {
        t.hasDate = t.hasTime = true;
    } else {
        return false;
    }
    if (t.hasDate && (t.mo < 1 || t.mo > 12 || t.d < 1 || t.d > 31)) return false;
    if (t.hasTime && (t.h > 23 || t.mi > 59 || t.s > 60)) return false;
    out = t;
    return true;
}

DateTime fromTimestamp(int64_t seconds)
{
    time_t tt = (time_t)seconds;
    struct tm tm;
    gmtime_r(&tt, &tm);
    DateTime t;
    t.y = tm.tm_year + 1900; t.mo = tm.tm_mon + 1; t.d = tm.tm_mday;
    t.h = tm.tm_hour; t.mi = tm.tm_min; t.s = tm.tm_sec;
    t.hasDate = t.hasTime = true;
    return t;
}

DateTime today()
{
    DateTime t = fromTimestamp(time(nullptr));
    t.h = t.mi = t.s = 0;
    t.hasTime = false;
    return t;
}

bool before(const DateTime& a, const DateTime& b)
{
    return std::make_tuple(a.y, a.mo, a.d, a.h, a.mi, a.s) < std::make_tuple(b.y, b.mo, b.d, b.h, b.mi, b.s);
}

// ---- Log -----------------------------------------------------------------------------------

void Log::add(int type, int code, const std::string& msg)
{
    LogItem item;
    item.ts = std::chrono::duration_cast<std::chrono::milliseconds>(std::chrono::system_clock::now().time_since_epoch()).count();
    item.type = type;
    item.code = code;
    item.msg = msg;
    v.push_back(item);
}

static const char* logTypeName(int type)
{
    static const char* names[] = {"Undefined", "Information", "Warning", "Error", "Debug"};
    return type >= 0 && type <= 4 ? names[type] : "Undefined";
}

// ---- exports -------------------------------------------------------------------------------

API int id3BiosealLibrary_GetVersion(char* version, int* size)
{
    return outStr(std::to_string(STANDIN_VERSION_MAJOR) + "." + std::to_string(STANDIN_VERSION_MINOR) + "." + std::to_string(STANDIN_VERSION_BUILD), version, size);
}

struct LibVersion { int32_t major, minor, build; };
API int id3BiosealLibrary_GetVersionEx(LibVersion* version)
{
    return outValue(LibVersion{STANDIN_VERSION_MAJOR, STANDIN_VERSION_MINOR, STANDIN_VERSION_BUILD}, version);
}

LIFECYCLE(id3BiosealStringArray, StringArray)

API int id3BiosealStringArray_Get(void* h, int index, char* item, int* size)
{
    HANDLE_OF(StringArray, a, h);
    if (index < 0 || index >= (int)a->v.size()) return E_PARAM;
    return outStr(a->v[index], item, size);
}

API int id3BiosealStringArray_GetCount(void* h, int* count)
{
    HANDLE_OF(StringArray, a, h);
    return outValue((int)a->v.size(), count);
}

API int id3BiosealStringArray_Contains(void* h, const char* item, BOOL32* result)
{
    HANDLE_OF(StringArray, a, h);
    if (!item) return E_PARAM;
    bool found = false;
    for (auto& s : a->v) found = found || s == item;
    return outValue((BOOL32)found, result);
}

LIFECYCLE(id3BiosealDateTime, DateTime)

#define DATETIME_GETTER(Name, member) \
    API int id3BiosealDateTime_##Name(void* h, int32_t* out) { HANDLE_OF(DateTime, t, h); return outValue((int32_t)t->member, out); }
DATETIME_GETTER(GetYear, y)
DATETIME_GETTER(GetMonth, mo)
DATETIME_GETTER(GetDay, d)
DATETIME_GETTER(GetHour, h)
DATETIME_GETTER(GetMinute, mi)
DATETIME_GETTER(GetSecond, s)

API int id3BiosealDateTime_IsValid(void* h, BOOL32* r) { HANDLE_OF(DateTime, t, h); return outValue((BOOL32)(t->hasDate || t->hasTime), r); }
API int id3BiosealDateTime_IsTimeValid(void* h, BOOL32* r) { HANDLE_OF(DateTime, t, h); return outValue((BOOL32)t->hasTime, r); }
API int id3BiosealDateTime_IsDateValid(void* h, BOOL32* r) { HANDLE_OF(DateTime, t, h); return outValue((BOOL32)t->hasDate, r); }
API int id3BiosealDateTime_IsDateTimeValid(void* h, BOOL32* r) { HANDLE_OF(DateTime, t, h); return outValue((BOOL32)(t->hasDate && t->hasTime), r); }

API int id3BiosealDateTime_ToString(void* h, char* result, int* size)
{
    HANDLE_OF(DateTime, t, h);
    return outStr(t->str(), result, size);
}

LIFECYCLE(id3BiosealDateTimeArray, DateTimeArray)

API int id3BiosealDateTimeArray_Get(void* h, int index, void* item)
{
    HANDLE_OF(DateTimeArray, a, h);
    return copyAt<DateTime>(a->v, index, item);
}

API int id3BiosealDateTimeArray_GetCount(void* h, int* count)
{
    HANDLE_OF(DateTimeArray, a, h);
    return outValue((int)a->v.size(), count);
}

LIFECYCLE(id3BiosealLogItem, LogItem)

API int id3BiosealLogItem_GetTimestamp(void* h, int64_t* ts) { HANDLE_OF(LogItem, i, h); return outValue(i->ts, ts); }
API int id3BiosealLogItem_GetMessage(void* h, char* msg, int* size) { HANDLE_OF(LogItem, i, h); return outStr(i->msg, msg, size); }
API int id3BiosealLogItem_GetItemType(void* h, int* type) { HANDLE_OF(LogItem, i, h); return outValue(i->type, type); }
API int id3BiosealLogItem_GetErrorCode(void* h, int* code) { HANDLE_OF(LogItem, i, h); return outValue(i->code, code); }

LIFECYCLE(id3BiosealLog, Log)

API int id3BiosealLog_Get(void* h, int index, void* item)
{
    HANDLE_OF(Log, l, h);
    return copyAt<LogItem>(l->v, index, item);
}

API int id3BiosealLog_GetCount(void* h, int* count)
{
    HANDLE_OF(Log, l, h);
    return outValue((int)l->v.size(), count);
}

API int id3BiosealLog_ExportToJson(void* h, const char* indentation, BOOL32 debug, char* result, int* size)
{
    HANDLE_OF(Log, l, h);
    json items = json::array();
    for (auto& i : l->v) {
        if (i.type == L_DEBUG && !debug) continue;
        items.push_back({{"timestamp", i.ts}, {"type", logTypeName(i.type)}, {"code", i.code}, {"message", i.msg}});
    }
    return outStr(dumpIndented(items, indentation), result, size);
}

API int id3BiosealLog_ExportToHtml(void* h, BOOL32 debug, char* result, int* size)
{
    HANDLE_OF(Log, l, h);
    std::string html = "<table>\n<tr><th>Timestamp</th><th>Type</th><th>Code</th><th>Message</th></tr>\n";
    for (auto& i : l->v) {
        if (i.type == L_DEBUG && !debug) continue;
        html += "<tr><td>" + std::to_string(i.ts) + "</td><td>" + logTypeName(i.type) + "</td><td>" +
                std::to_string(i.code) + "</td><td>" + htmlEscape(i.msg) + "</td></tr>\n";
    }
    html += "</table>\n";
    return outStr(html, result, size);
}
