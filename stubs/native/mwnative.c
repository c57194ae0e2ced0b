/*
 * Stand-in for the user32.dll and gdi32.dll entries that src/ imports (mapped here by
 * MwPharm.dll.config): GetKeyState and GetAsyncKeyState read the X display's key state
 * (XQueryKeymap; Caps Lock and Num Lock toggles from the XKB lock state); GetDeviceCaps answers
 * the screen sizes from the X display; the clipboard is held in-process; the enhanced-metafile
 * entries are plain.
 */
#include <stdint.h>
#include <stdio.h>
#include <pthread.h>
#include <X11/Xlib.h>
#include <X11/XKBlib.h>
#include <X11/keysym.h>

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *dpy;
static int tried;

/* The display is opened once, on first use; without one every key reads as up. */
static Display *display(void)
{
    if (!tried) {
        tried = 1;
        dpy = XOpenDisplay(NULL);
    }
    return dpy;
}

/* Windows virtual-key code to up to two X keysyms (left and right variants). */
static int keysyms(int vk, KeySym ks[2])
{
    ks[1] = NoSymbol;
    if (vk >= 'A' && vk <= 'Z') { ks[0] = XK_a + (vk - 'A'); return 1; }
    if (vk >= '0' && vk <= '9') { ks[0] = XK_0 + (vk - '0'); return 1; }
    if (vk >= 0x60 && vk <= 0x69) { ks[0] = XK_KP_0 + (vk - 0x60); return 1; }
    if (vk >= 0x70 && vk <= 0x87) { ks[0] = XK_F1 + (vk - 0x70); return 1; }
    switch (vk) {
    case 0x08: ks[0] = XK_BackSpace; break;
    case 0x09: ks[0] = XK_Tab; break;
    case 0x0D: ks[0] = XK_Return; ks[1] = XK_KP_Enter; break;
    case 0x10: ks[0] = XK_Shift_L; ks[1] = XK_Shift_R; break;
    case 0x11: ks[0] = XK_Control_L; ks[1] = XK_Control_R; break;
    case 0x12: ks[0] = XK_Alt_L; ks[1] = XK_Alt_R; break;
    case 0x13: ks[0] = XK_Pause; break;
    case 0x14: ks[0] = XK_Caps_Lock; break;
    case 0x1B: ks[0] = XK_Escape; break;
    case 0x20: ks[0] = XK_space; break;
    case 0x21: ks[0] = XK_Prior; break;
    case 0x22: ks[0] = XK_Next; break;
    case 0x23: ks[0] = XK_End; break;
    case 0x24: ks[0] = XK_Home; break;
    case 0x25: ks[0] = XK_Left; break;
    case 0x26: ks[0] = XK_Up; break;
    case 0x27: ks[0] = XK_Right; break;
    case 0x28: ks[0] = XK_Down; break;
    case 0x2C: ks[0] = XK_Print; break;
    case 0x2D: ks[0] = XK_Insert; break;
    case 0x2E: ks[0] = XK_Delete; break;
    case 0x5B: ks[0] = XK_Super_L; break;
    case 0x5C: ks[0] = XK_Super_R; break;
    case 0x6A: ks[0] = XK_KP_Multiply; break;
    case 0x6B: ks[0] = XK_KP_Add; break;
    case 0x6D: ks[0] = XK_KP_Subtract; break;
    case 0x6E: ks[0] = XK_KP_Decimal; break;
    case 0x6F: ks[0] = XK_KP_Divide; break;
    case 0x90: ks[0] = XK_Num_Lock; break;
    case 0x91: ks[0] = XK_Scroll_Lock; break;
    case 0xA0: ks[0] = XK_Shift_L; break;
    case 0xA1: ks[0] = XK_Shift_R; break;
    case 0xA2: ks[0] = XK_Control_L; break;
    case 0xA3: ks[0] = XK_Control_R; break;
    case 0xA4: ks[0] = XK_Alt_L; break;
    case 0xA5: ks[0] = XK_Alt_R; break;
    default: return 0;
    }
    return ks[1] == NoSymbol ? 1 : 2;
}

/* High bit 0x8000 while down; low bit 1 while Caps Lock or Num Lock is locked on. */
static short key_state(int vk)
{
    KeySym ks[2];
    char keys[32];
    short state = 0;
    int i, n;

    pthread_mutex_lock(&lock);
    Display *d = display();
    n = keysyms(vk, ks);
    if (d && n) {
        XQueryKeymap(d, keys);
        for (i = 0; i < n; i++) {
            KeyCode kc = XKeysymToKeycode(d, ks[i]);
            if (kc && (keys[kc / 8] & (1 << (kc % 8))))
                state |= (short)0x8000;
        }
        if (vk == 0x14 || vk == 0x90) {
            XkbStateRec st;
            unsigned mask = vk == 0x14 ? LockMask : XkbKeysymToModifiers(d, XK_Num_Lock);
            if (XkbGetState(d, XkbUseCoreKbd, &st) == Success && (st.locked_mods & mask))
                state |= 1;
        }
    }
    pthread_mutex_unlock(&lock);
    return state;
}

short GetKeyState(int vk) { return key_state(vk); }
short GetAsyncKeyState(int vk) { return key_state(vk); }

/*
 * Clipboard: in-process. OpenClipboard fails while it is open, CloseClipboard closes it;
 * EmptyClipboard and SetClipboardData fail unless it is open. One format and handle are held.
 */
static int clip_open;
static unsigned clip_format;
static void *clip_data;

int OpenClipboard(void *owner)
{
    int ok;
    pthread_mutex_lock(&lock);
    ok = !clip_open;
    clip_open = 1;
    pthread_mutex_unlock(&lock);
    return ok;
}

int EmptyClipboard(void)
{
    int ok;
    pthread_mutex_lock(&lock);
    ok = clip_open;
    if (ok) {
        clip_format = 0;
        clip_data = NULL;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

void *SetClipboardData(unsigned format, void *data)
{
    void *res = NULL;
    pthread_mutex_lock(&lock);
    if (clip_open) {
        clip_format = format;
        clip_data = data;
        res = data;
    }
    pthread_mutex_unlock(&lock);
    return res;
}

int CloseClipboard(void)
{
    int ok;
    pthread_mutex_lock(&lock);
    ok = clip_open;
    clip_open = 0;
    pthread_mutex_unlock(&lock);
    return ok;
}

/*
 * Enhanced metafiles: Mono's Metafile.GetHenhmetafile gives libgdiplus's own metafile pointer,
 * and libgdiplus records none of the drawing into it. So a copy to memory is the same handle, and
 * a copy to a file writes a valid empty EMF (a header and the end record, reference device from
 * the display at 96 dpi; the path's backslashes turned to slashes) and gives the handle back.
 * Deleting leaves the pointer alone: the Metafile object owns it.
 */
static int screen_size(int *w, int *h);

void *CopyEnhMetaFile(void *src, const char *file)
{
    if (!src)
        return NULL;
    if (file) {
        char path[4096];
        size_t i;
        int w, h;
        snprintf(path, sizeof path, "%s", file);
        for (i = 0; path[i]; i++)
            if (path[i] == '\\')
                path[i] = '/';
        screen_size(&w, &h);
        /* EMR_HEADER (108 bytes, with szlMicrometers) then EMR_EOF (20 bytes), little-endian. */
        uint32_t rec[32] = {
            1, 108, 0, 0, 0, 0, 0, 0, 0, 0,     /* iType, nSize, rclBounds, rclFrame */
            0x464D4520, 0x10000, 128, 2, 1,     /* " EMF", nVersion, nBytes, nRecords, nHandles */
            0, 0, 0,                            /* nDescription, offDescription, nPalEntries */
            (uint32_t)w, (uint32_t)h,           /* szlDevice (pixels) */
            (uint32_t)(w * 254 / 960), (uint32_t)(h * 254 / 960),   /* szlMillimeters */
            0, 0, 0,                            /* cbPixelFormat, offPixelFormat, bOpenGL */
            (uint32_t)(w * 254000 / 960), (uint32_t)(h * 254000 / 960), /* szlMicrometers */
            14, 20, 0, 16, 20                   /* EMR_EOF */
        };
        FILE *f = fopen(path, "wb");
        if (!f)
            return NULL;
        i = fwrite(rec, sizeof rec, 1, f);
        if (fclose(f) != 0 || i != 1)
            return NULL;
    }
    return src;
}

int DeleteEnhMetaFile(void *emf) { return emf != NULL; }

/* Screen size in pixels from the X display, else 1024 by 768. */
static int screen_size(int *w, int *h)
{
    int ok = 0;
    *w = 1024;
    *h = 768;
    pthread_mutex_lock(&lock);
    Display *d = display();
    if (d) {
        *w = DisplayWidth(d, DefaultScreen(d));
        *h = DisplayHeight(d, DefaultScreen(d));
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

/* Device caps: the screen's size (no scaling: logical equals physical) and 96 dpi. */
int GetDeviceCaps(void *hdc, int index)
{
    int w, h;
    screen_size(&w, &h);
    switch (index) {
    case 8:   /* HORZRES */
    case 118: /* DESKTOPHORZRES */
        return w;
    case 10:  /* VERTRES */
    case 117: /* DESKTOPVERTRES */
        return h;
    case 88:  /* LOGPIXELSX */
    case 90:  /* LOGPIXELSY */
        return 96;
    default:
        return 0;
    }
}
