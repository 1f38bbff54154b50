/* Stand-in for the Windows API under Mono (user32, gdi32, the kernel32 profile functions and disk
 * cache query): each
 * entry point the project calls hands its arguments to the method of the same name in
 * BRIVONOR.Win32.Host.Api (Win32Host.cs, beside this library), which does the work on Mono's
 * window system. Built with gcc against the headers of Mono's embedding API; the running Mono
 * process provides the symbols. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <mono/jit/jit.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>

static MonoClass *api_class(void)
{
    static MonoClass *api;
    if (!api) {
        Dl_info info;
        char path[4096];
        dladdr((void *)api_class, &info);
        snprintf(path, sizeof path, "%s", info.dli_fname);
        char *slash = strrchr(path, '/');
        snprintf(slash ? slash + 1 : path, sizeof path - (slash ? slash + 1 - path : 0), "BRIVONOR.Win32.Host.dll");
        MonoAssembly *assembly = mono_domain_assembly_open(mono_domain_get(), path);
        if (!assembly) {
            fprintf(stderr, "win32 stand-in: cannot load %s\n", path);
            return NULL;
        }
        api = mono_class_from_name(mono_assembly_get_image(assembly), "BRIVONOR.Win32.Host", "Api");
    }
    return api;
}

static MonoObject *call(const char *name, int count, void **args)
{
    MonoClass *api = api_class();
    MonoMethod *method = api ? mono_class_get_method_from_name(api, name, count) : NULL;
    if (!method) {
        fprintf(stderr, "win32 stand-in: no method %s\n", name);
        return NULL;
    }
    MonoObject *exception = NULL;
    MonoObject *result = mono_runtime_invoke(method, NULL, args, &exception);
    if (exception) {
        MonoString *text = mono_object_to_string(exception, NULL);
        char *utf8 = text ? mono_string_to_utf8(text) : NULL;
        fprintf(stderr, "win32 stand-in: %s failed: %s\n", name, utf8 ? utf8 : "?");
        mono_free(utf8);
        return NULL;
    }
    return result;
}

#define RESULT(type, r) ((r) ? *(type *)mono_object_unbox(r) : (type)0)

/* user32 */
int PostMessage(void *hwnd, unsigned msg, void *w, void *l)
{ void *a[] = { &hwnd, &msg, &w, &l }; return RESULT(int, call("PostMessage", 4, a)); }
void *SendMessage(void *hwnd, unsigned msg, void *w, void *l)
{ void *a[] = { &hwnd, &msg, &w, &l }; return RESULT(void *, call("SendMessage", 4, a)); }
int GetWindowRect(void *hwnd, void *rect)
{ void *a[] = { &hwnd, &rect }; return RESULT(int, call("GetWindowRect", 2, a)); }
int SetWindowPos(void *hwnd, void *after, int x, int y, int cx, int cy, unsigned flags)
{ void *a[] = { &hwnd, &after, &x, &y, &cx, &cy, &flags }; return RESULT(int, call("SetWindowPos", 7, a)); }
void *GetWindowDC(void *hwnd)
{ void *a[] = { &hwnd }; return RESULT(void *, call("GetWindowDC", 1, a)); }
int ReleaseDC(void *hwnd, void *hdc)
{ void *a[] = { &hwnd, &hdc }; return RESULT(int, call("ReleaseDC", 2, a)); }
short GetKeyState(int vk)
{ void *a[] = { &vk }; return RESULT(short, call("GetKeyState", 1, a)); }
void *GetKeyboardLayout(unsigned thread)
{ void *a[] = { &thread }; return RESULT(void *, call("GetKeyboardLayout", 1, a)); }
unsigned MapVirtualKeyEx(unsigned code, unsigned type, void *hkl)
{ void *a[] = { &code, &type, &hkl }; return RESULT(unsigned, call("MapVirtualKeyEx", 3, a)); }
int ToUnicodeEx(unsigned vk, unsigned scan, void *state, void *buffer, int size, unsigned flags, void *hkl)
{ void *a[] = { &vk, &scan, &state, &buffer, &size, &flags, &hkl }; return RESULT(int, call("ToUnicodeEx", 7, a)); }
void keybd_event(unsigned char vk, unsigned char scan, unsigned flags, int extra)
{ void *a[] = { &vk, &scan, &flags, &extra }; call("keybd_event", 4, a); }
void *SetWindowsHookEx(int id, void *proc, void *module, unsigned thread)
{ void *a[] = { &id, &proc, &module, &thread }; return RESULT(void *, call("SetWindowsHookEx", 4, a)); }
int UnhookWindowsHookEx(void *hook)
{ void *a[] = { &hook }; return RESULT(int, call("UnhookWindowsHookEx", 1, a)); }
void *CallNextHookEx(void *hook, int code, void *w, void *l)
{ void *a[] = { &hook, &code, &w, &l }; return RESULT(void *, call("CallNextHookEx", 4, a)); }

/* gdi32 */
void *CreateCompatibleDC(void *hdc)
{ void *a[] = { &hdc }; return RESULT(void *, call("CreateCompatibleDC", 1, a)); }
void *CreateCompatibleBitmap(void *hdc, int w, int h)
{ void *a[] = { &hdc, &w, &h }; return RESULT(void *, call("CreateCompatibleBitmap", 3, a)); }
void *CreateSolidBrush(int color)
{ void *a[] = { &color }; return RESULT(void *, call("CreateSolidBrush", 1, a)); }
void *SelectObject(void *hdc, void *obj)
{ void *a[] = { &hdc, &obj }; return RESULT(void *, call("SelectObject", 2, a)); }
int DeleteObject(void *obj)
{ void *a[] = { &obj }; return RESULT(int, call("DeleteObject", 1, a)); }
int DeleteDC(void *hdc)
{ void *a[] = { &hdc }; return RESULT(int, call("DeleteDC", 1, a)); }
int PatBlt(void *hdc, int x, int y, int w, int h, unsigned rop)
{ void *a[] = { &hdc, &x, &y, &w, &h, &rop }; return RESULT(int, call("PatBlt", 6, a)); }
int BitBlt(void *dst, int x, int y, int w, int h, void *src, int sx, int sy, unsigned rop)
{ void *a[] = { &dst, &x, &y, &w, &h, &src, &sx, &sy, &rop }; return RESULT(int, call("BitBlt", 9, a)); }
int SetDIBitsToDevice(void *hdc, int x, int y, int w, int h, int sx, int sy, int start, int lines, void *bits, void *bmi, int usage)
{ void *a[] = { &hdc, &x, &y, &w, &h, &sx, &sy, &start, &lines, &bits, &bmi, &usage }; return RESULT(int, call("SetDIBitsToDevice", 12, a)); }

/* kernel32 */
void *CreateFile(const void *name, unsigned access, unsigned share, void *security, unsigned creation, unsigned flags, void *tmpl)
{
    void *a[] = { &name, &access, &share, &security, &creation, &flags, &tmpl };
    void *handle = RESULT(void *, call("CreateFile", 7, a));
    if (handle == (void *)-1)
        errno = ENOENT;
    return handle;
}
int DeviceIoControl(void *device, unsigned code, void *in, int in_size, void *out, int out_size, void *returned, void *overlapped)
{
    void *a[] = { &device, &code, &in, &in_size, &out, &out_size, &returned, &overlapped };
    int done = RESULT(int, call("DeviceIoControl", 8, a));
    if (!done)
        errno = ENOTTY;
    return done;
}
int CloseHandle(void *handle)
{ void *a[] = { &handle }; return RESULT(int, call("CloseHandle", 1, a)); }
void *GetModuleHandle(const char *name)
{ void *a[] = { &name }; return RESULT(void *, call("GetModuleHandle", 1, a)); }
int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size, const char *file)
{ void *a[] = { &section, &key, &def, &buffer, &size, &file }; return RESULT(int, call("GetPrivateProfileString", 6, a)); }
int GetPrivateProfileSection(const char *section, char *buffer, int size, const char *file)
{ void *a[] = { &section, &buffer, &size, &file }; return RESULT(int, call("GetPrivateProfileSection", 4, a)); }
long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{ void *a[] = { &section, &key, &value, &file }; return RESULT(int, call("WritePrivateProfileString", 4, a)); }
