/* Stand-in for Windows' COM class activation (ole32.dll CoCreateInstance), which Mono lacks, for the
 * host programs FaxHelperXps starts through COM (Word, Excel). Not COM: the class registry is
 * OfficeStandIn.dll beside this library (its Office.ClassRegistry finds the class registered for the
 * CLSID), run in the calling Mono runtime; the object's IUnknown is asked for the wanted interface.
 * Built as bin/libole32.so; bin/faxhome/.mono/config maps ole32.dll to it. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <libgen.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;
typedef struct _MonoObject MonoObject;
void *mono_domain_get(void);
void *mono_domain_assembly_open(void *domain, const char *name);
void *mono_assembly_get_image(void *assembly);
void *mono_class_from_name(void *image, const char *name_space, const char *name);
void *mono_class_get_method_from_name(void *klass, const char *name, int param_count);
void *mono_string_new(void *domain, const char *text);
MonoObject *mono_runtime_invoke(void *method, void *obj, void **params, MonoObject **exc);
void *mono_object_unbox(MonoObject *obj);

#define REGDB_E_CLASSNOTREG ((int32_t)0x80040154)
#define E_POINTER ((int32_t)0x80004003)

typedef int32_t (*QueryInterface)(void *self, const GUID *iid, void **ppv);
typedef uint32_t (*Release)(void *self);

int32_t CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **ppv)
{
    if (!ppv)
        return E_POINTER;
    *ppv = NULL;

    Dl_info self;
    char dir[4096], path[4200], id[40];
    if (!dladdr((void *)CoCreateInstance, &self))
        return REGDB_E_CLASSNOTREG;
    strncpy(dir, self.dli_fname, sizeof(dir) - 1);
    dir[sizeof(dir) - 1] = 0;
    snprintf(path, sizeof(path), "%s/OfficeStandIn.dll", dirname(dir));
    snprintf(id, sizeof(id), "%08x-%04x-%04x-%02x%02x-%02x%02x%02x%02x%02x%02x", clsid->Data1, clsid->Data2, clsid->Data3,
             clsid->Data4[0], clsid->Data4[1], clsid->Data4[2], clsid->Data4[3], clsid->Data4[4], clsid->Data4[5], clsid->Data4[6], clsid->Data4[7]);

    void *domain = mono_domain_get();
    void *assembly = mono_domain_assembly_open(domain, path);
    void *klass = assembly ? mono_class_from_name(mono_assembly_get_image(assembly), "Office", "ClassRegistry") : NULL;
    void *method = klass ? mono_class_get_method_from_name(klass, "CreateInstance", 1) : NULL;
    if (!method)
        return REGDB_E_CLASSNOTREG;
    void *args[1] = { mono_string_new(domain, id) };
    MonoObject *exc = NULL;
    MonoObject *result = mono_runtime_invoke(method, NULL, args, &exc);
    if (exc || !result)
        return REGDB_E_CLASSNOTREG;
    void *unknown = *(void **)mono_object_unbox(result);
    if (!unknown)
        return REGDB_E_CLASSNOTREG;

    void **vtable = *(void ***)unknown;
    int32_t hr = ((QueryInterface)vtable[0])(unknown, iid, ppv);
    ((Release)vtable[2])(unknown);
    return hr;
}
