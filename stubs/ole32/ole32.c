/*
 * Stand-in for Windows' ole32, the COM runtime this machine lacks. Mono calls CoCreateInstance from
 * it when code does `new` of a [ComImport] class; this library hands the call to the managed
 * DirectShowLib.ComFactory, whose objects come back as real COM objects (Mono's COM callable
 * wrappers), so casts to COM interfaces and Marshal.ReleaseComObject work on them.
 * Built by build.sh into libole32.so; the start and test scripts put it on LD_LIBRARY_PATH.
 */
#include <stdint.h>
#include <mono/jit/jit.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/class.h>
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>

#define E_FAIL ((int32_t)0x80004005)
#define REGDB_E_CLASSNOTREG ((int32_t)0x80040154)

int32_t CoCreateInstance(const void *iClsid, void *iOuter, uint32_t iContext, const void *iIid, void **oObject)
{
    static MonoMethod *sCreate;
    if (sCreate == NULL)
    {
        MonoImage *lImage = mono_image_loaded("DirectShowLib");
        if (lImage == NULL)
            return REGDB_E_CLASSNOTREG;
        MonoClass *lFactory = mono_class_from_name(lImage, "DirectShowLib", "ComFactory");
        if (lFactory == NULL)
            return REGDB_E_CLASSNOTREG;
        sCreate = mono_class_get_method_from_name(lFactory, "CreateInstance", 3);
        if (sCreate == NULL)
            return REGDB_E_CLASSNOTREG;
    }
    /* Each IntPtr argument is passed as a pointer to it. */
    void *lArgs[3] = { &iClsid, &iIid, &oObject };
    MonoObject *lException = NULL;
    MonoObject *lResult = mono_runtime_invoke(sCreate, NULL, lArgs, &lException);
    if (lException != NULL || lResult == NULL)
        return E_FAIL;
    return *(int32_t *)mono_object_unbox(lResult);
}

int32_t CoInitialize(void *iReserved)
{
    return 0;
}

int32_t CoInitializeEx(void *iReserved, uint32_t iModel)
{
    return 0;
}

void CoUninitialize(void)
{
}
