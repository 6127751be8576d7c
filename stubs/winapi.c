/*
 * Stand-in for the Windows API (User32.dll, gdi32.dll) that QuavaVex imports, for running the
 * library under Mono on Linux, where Windows itself is missing. It is not Windows: it keeps
 * windows, classes and one message queue in memory and draws nothing. A device context from
 * GetDC is a libgdiplus graphics, which Mono's Graphics.FromHdc accepts; an HBITMAP from
 * Bitmap.GetHbitmap is a libgdiplus image. Mono maps the DLL names to this library through
 * QuavaVex.dll.config, and reads Marshal.GetLastWin32Error from errno.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define WM_DESTROY 2
#define WM_CLOSE 16
#define WM_QUIT 18
#define ERROR_INVALID_WINDOW_HANDLE 1400
#define ERROR_CANNOT_FIND_WND_CLASS 1407
#define ERROR_CLASS_ALREADY_EXISTS 1410
#define ERROR_CLASS_HAS_WINDOWS 1412

typedef intptr_t (*WNDPROC)(void *hwnd, int msg, intptr_t wparam, intptr_t lparam);

typedef struct {
    int style;
    WNDPROC proc;
    int cls_extra, wnd_extra;
    void *instance, *icon, *cursor, *background;
    const uint16_t *menu_name, *class_name;
} WNDCLASSW;

typedef struct {
    void *hwnd;
    int message;
    intptr_t wparam, lparam;
    int time, x, y;
} MSG;

typedef struct wndclass { char name[256]; WNDPROC proc; struct wndclass *next; } wndclass;
typedef struct window { intptr_t handle; wndclass *cls; int visible, enabled; struct window *next; } window;
typedef struct message { MSG msg; struct message *next; } message;
typedef struct { void *selected; } memory_dc;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t posted = PTHREAD_COND_INITIALIZER;
static wndclass *classes;
static window *windows;
static message *queue_head, *queue_tail;
static intptr_t next_handle = 0x10000;
static intptr_t active;
static short next_atom = 0xC000;

/* libgdiplus, which Mono's System.Drawing runs on */
extern int GdipCreateBitmapFromScan0(int w, int h, int stride, int format, void *scan0, void **bitmap);
extern int GdipGetImageGraphicsContext(void *image, void **graphics);
extern int GdipDeleteGraphics(void *graphics);
extern int GdipDisposeImage(void *image);
#define PixelFormat32bppARGB 0x26200A

static void *screen;

static void utf16_to_ascii(const uint16_t *s, char *out, size_t size)
{
    size_t i = 0;
    for (; s && s[i] && i + 1 < size; i++)
        out[i] = (char)s[i];
    out[i] = 0;
}

static wndclass *find_class(const char *name)
{
    wndclass *c = classes;
    while (c && strcmp(c->name, name) != 0)
        c = c->next;
    return c;
}

static window *find_window(void *hwnd)
{
    window *w = windows;
    while (w && w->handle != (intptr_t)hwnd)
        w = w->next;
    return w;
}

/* User32.dll */

void *GetDC(void *hwnd)
{
    void *graphics = NULL;
    pthread_mutex_lock(&lock);
    if (!screen)
        GdipCreateBitmapFromScan0(1, 1, 0, PixelFormat32bppARGB, NULL, &screen);
    pthread_mutex_unlock(&lock);
    return screen && GdipGetImageGraphicsContext(screen, &graphics) == 0 ? graphics : NULL;
}

int ReleaseDC(void *hwnd, void *hdc)
{
    return hdc && GdipDeleteGraphics(hdc) == 0;
}

short RegisterClassW(const WNDCLASSW *wc)
{
    char name[256];
    utf16_to_ascii(wc->class_name, name, sizeof name);
    pthread_mutex_lock(&lock);
    short atom = 0;
    if (find_class(name)) {
        errno = ERROR_CLASS_ALREADY_EXISTS;
    } else {
        wndclass *c = calloc(1, sizeof *c);
        strcpy(c->name, name);
        c->proc = wc->proc;
        c->next = classes;
        classes = c;
        atom = next_atom++;
    }
    pthread_mutex_unlock(&lock);
    return atom;
}

int UnregisterClass(const char *name, void *instance)
{
    pthread_mutex_lock(&lock);
    wndclass **p = &classes;
    while (*p && strcmp((*p)->name, name) != 0)
        p = &(*p)->next;
    window *w = windows;
    while (*p && w && w->cls != *p)
        w = w->next;
    int ok = *p && !w;
    if (ok) {
        wndclass *c = *p;
        *p = c->next;
        free(c);
    } else {
        errno = *p ? ERROR_CLASS_HAS_WINDOWS : ERROR_CANNOT_FIND_WND_CLASS;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

void *CreateWindowExW(int ex_style, const uint16_t *class_name, const uint16_t *window_name, int style,
                      int x, int y, int width, int height, void *parent, void *menu, void *instance, void *param)
{
    char name[256];
    utf16_to_ascii(class_name, name, sizeof name);
    pthread_mutex_lock(&lock);
    window *w = NULL;
    wndclass *c = find_class(name);
    if (c) {
        w = calloc(1, sizeof *w);
        w->handle = next_handle++;
        w->cls = c;
        w->enabled = 1;
        w->next = windows;
        windows = w;
    } else {
        errno = ERROR_CANNOT_FIND_WND_CLASS;
    }
    pthread_mutex_unlock(&lock);
    return w ? (void *)w->handle : NULL;
}

int DestroyWindow(void *hwnd)
{
    pthread_mutex_lock(&lock);
    window *w = find_window(hwnd);
    WNDPROC proc = w ? w->cls->proc : NULL;
    pthread_mutex_unlock(&lock);
    if (!w) {
        errno = ERROR_INVALID_WINDOW_HANDLE;
        return 0;
    }

    proc(hwnd, WM_DESTROY, 0, 0);

    pthread_mutex_lock(&lock);
    window **p = &windows;
    while (*p && *p != w)
        p = &(*p)->next;
    if (*p)
        *p = w->next;
    if (active == (intptr_t)hwnd)
        active = 0;
    pthread_mutex_unlock(&lock);
    free(w);
    return 1;
}

int ShowWindow(void *hwnd, int cmd)
{
    pthread_mutex_lock(&lock);
    window *w = find_window(hwnd);
    int was_visible = w && w->visible;
    if (w) {
        w->visible = cmd != 0;
        if (cmd == 5) /* SW_SHOW activates */
            active = w->handle;
    }
    pthread_mutex_unlock(&lock);
    return was_visible;
}

int UpdateLayeredWindow(void *hwnd, void *hdc_dst, void *pos, void *size, void *hdc_src, void *src_pos,
                        int key, void *blend, int flags)
{
    pthread_mutex_lock(&lock);
    int ok = find_window(hwnd) != NULL;
    pthread_mutex_unlock(&lock);
    if (!ok)
        errno = ERROR_INVALID_WINDOW_HANDLE;
    return ok;
}

int EnableWindow(void *hwnd, int enable)
{
    pthread_mutex_lock(&lock);
    window *w = find_window(hwnd);
    int was_disabled = w && !w->enabled;
    if (w)
        w->enabled = enable;
    pthread_mutex_unlock(&lock);
    return was_disabled;
}

void *GetActiveWindow(void)
{
    return (void *)active;
}

void *SetActiveWindow(void *hwnd)
{
    pthread_mutex_lock(&lock);
    intptr_t previous = active;
    if (!hwnd || find_window(hwnd))
        active = (intptr_t)hwnd;
    else
        errno = ERROR_INVALID_WINDOW_HANDLE;
    pthread_mutex_unlock(&lock);
    return (void *)previous;
}

void *LoadCursor(void *instance, intptr_t id)
{
    /* the system cursors have no image here; the resource id stands for the cursor */
    return (void *)id;
}

intptr_t DefWindowProc(void *hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
    if (msg == WM_CLOSE)
        DestroyWindow(hwnd);
    return 0;
}

intptr_t SendMessageA(void *hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
    /* Mono's own controls are not windows of this stand-in; WM_SETREDRAW answers 0 as on Windows */
    pthread_mutex_lock(&lock);
    window *w = find_window(hwnd);
    WNDPROC proc = w ? w->cls->proc : NULL;
    pthread_mutex_unlock(&lock);
    return proc ? proc(hwnd, msg, wparam, lparam) : 0;
}

int ShowScrollBar(void *hwnd, int bar, int show)
{
    /* Mono draws its own scrollbars; there is none here to show or hide */
    return 1;
}

int PostMessage(void *hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
    pthread_mutex_lock(&lock);
    int ok = !hwnd || find_window(hwnd);
    if (ok) {
        message *m = calloc(1, sizeof *m);
        m->msg.hwnd = hwnd;
        m->msg.message = msg;
        m->msg.wparam = wparam;
        m->msg.lparam = lparam;
        if (queue_tail)
            queue_tail->next = m;
        else
            queue_head = m;
        queue_tail = m;
        pthread_cond_signal(&posted);
    } else {
        errno = ERROR_INVALID_WINDOW_HANDLE;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int GetMessage(MSG *msg, void *hwnd, int min, int max)
{
    pthread_mutex_lock(&lock);
    while (!queue_head)
        pthread_cond_wait(&posted, &lock);
    message *m = queue_head;
    queue_head = m->next;
    if (!queue_head)
        queue_tail = NULL;
    pthread_mutex_unlock(&lock);
    *msg = m->msg;
    free(m);
    return msg->message != WM_QUIT;
}

int TranslateMessage(const MSG *msg)
{
    /* no keyboard input reaches this stand-in, so there is nothing to translate */
    return 0;
}

intptr_t DispatchMessage(const MSG *msg)
{
    return SendMessageA(msg->hwnd, msg->message, msg->wparam, msg->lparam);
}

/* gdi32.dll */

void *CreateCompatibleDC(void *hdc)
{
    return calloc(1, sizeof(memory_dc));
}

void *SelectObject(void *hdc, void *object)
{
    memory_dc *dc = hdc;
    void *previous = dc->selected;
    dc->selected = object;
    return previous;
}

int DeleteDC(void *hdc)
{
    free(hdc);
    return hdc != NULL;
}

int DeleteObject(void *object)
{
    return object && GdipDisposeImage(object) == 0;
}
