// Stand-in for the native id3Bioseal library (see common.h): the licence calls. It holds no
// licence and makes none, so every check refuses; the licence server and the card reader are not
// here, so activation and card calls always refuse. Only the hardware codes are computed.
#include "common.h"
#include <fstream>
#include <sstream>
#include <sys/stat.h>
#include <sys/statvfs.h>

enum {
    LE_PARAM = -102, LE_NOT_FOUND = -103, LE_INVALID = -104, LE_MISSING_FILE = -117,
    LE_DEVICE = -118, LE_ACTIVATION = -119,
};
enum { HW_LINUX_OS = 3 };

API int id3BiosealLicense_CheckLicense(const char* path, void*)
{
    if (!path) return LE_NOT_FOUND;
    struct stat st;
    if (stat(path, &st) != 0 || !S_ISREG(st.st_mode)) return LE_MISSING_FILE;
    return LE_INVALID;  // nothing here can verify a licence
}

API int id3BiosealLicense_CheckLicenseBuffer(const char* data, int size, void*)
{
    return !data || size <= 0 ? LE_PARAM : LE_INVALID;
}

API int id3BiosealLicense_CheckModule(const char*) { return LE_NOT_FOUND; }
API int id3BiosealLicense_GetModuleCount(int*) { return LE_NOT_FOUND; }
API int id3BiosealLicense_GetModuleName(int, char*, int*) { return LE_NOT_FOUND; }
API int id3BiosealLicense_GetModuleValue(const char*, int*) { return LE_NOT_FOUND; }
API int id3BiosealLicense_GetLicenseName(char*, int*) { return LE_NOT_FOUND; }
API int id3BiosealLicense_GetLicenseType(int*) { return LE_NOT_FOUND; }
API int id3BiosealLicense_GetLicenseOwner(char*, int*) { return LE_NOT_FOUND; }
API int id3BiosealLicense_GetProductReference(char*, int*) { return LE_NOT_FOUND; }
API int id3BiosealLicense_GetLicensePath(char*, int*) { return LE_NOT_FOUND; }
API int id3BiosealLicense_GetRemainingDays(int*) { return LE_NOT_FOUND; }
API int id3BiosealLicense_GetExpiryDate(char*, int*) { return LE_NOT_FOUND; }
API int id3BiosealLicense_GetLicenseFileHardwareCode(char*, int*) { return LE_NOT_FOUND; }
API int id3BiosealLicense_GetLicenseFileSerial(char*, int*) { return LE_NOT_FOUND; }
API int id3BiosealLicense_GetLicenseComment(char*, int*) { return LE_NOT_FOUND; }

// The card reader isn't here.
API int id3BiosealLicense_CheckLicenseWithCard(const char*, char*, int*) { return LE_NOT_FOUND; }
API int id3BiosealLicense_CheckLicenseBufferWithCard(const char*, int, char*, int*) { return LE_NOT_FOUND; }
API int id3BiosealLicense_FinalizeCheckLicenseWithCard(const char*, int) { return LE_NOT_FOUND; }

// The licence server isn't here: it always refuses.
API int id3BiosealLicense_Activate(const char*, const char*, const char*, const char*, const char*, const char*) { return LE_ACTIVATION; }
API int id3BiosealLicense_ActivateBuffer(const char*, const char*, const char*, const char*, const char*, char*, int*) { return LE_ACTIVATION; }
API int id3BiosealLicense_ActivateSerialKey(const char*, const char*, const char*, const char*) { return LE_ACTIVATION; }
API int id3BiosealLicense_ActivateSerialKeyBuffer(const char*, const char*, const char*, char*, int*) { return LE_ACTIVATION; }
API int id3BiosealLicense_ActivateActivationKey(const char*, const char*, const char*, const char*) { return LE_ACTIVATION; }
API int id3BiosealLicense_ActivateActivationKeyBuffer(const char*, const char*, const char*, char*, int*) { return LE_ACTIVATION; }
API int id3BiosealLicense_Reactivate(const char*, const char*, const char*) { return LE_ACTIVATION; }
API int id3BiosealLicense_ReactivateBuffer(const char*, const char*, char*, int*) { return LE_ACTIVATION; }

API int id3BiosealLicense_GetHostHardwareCode(int type, char* code, int* size, void*)
{
    if (type != HW_LINUX_OS) return LE_DEVICE;
    std::ifstream in("/etc/machine-id", std::ios::binary);
    if (!in) return LE_MISSING_FILE;
    std::stringstream id;
    id << in.rdbuf();
    return outStr(sha256Hex(id.str()), code, size);
}

API int id3BiosealLicense_GetExternalDriveHardwareCode(int, char* code, int* size, const char* path)
{
    struct statvfs st;
    if (statvfs(path ? path : ".", &st) != 0) return LE_MISSING_FILE;
    unsigned long fsid = st.f_fsid;
    return outStr(sha256Hex(std::string(reinterpret_cast<const char*>(&fsid), sizeof fsid)), code, size);
}

API int id3BiosealLicense_GetApplicationHardwareCode(const char* name, const char* certificate, char* code, int* size)
{
    if (!name) return LE_PARAM;
    return outStr(sha256Hex(inStr(name) + inStr(certificate)), code, size);
}
