/* Stand-in for user32.dll: the FindWindow, PostMessage (WM_CLOSE) and AnimateWindow that MYSQL declares, over X11. */
#include <X11/Xlib.h>
#include <stdint.h>
#include <string.h>

static Display *display(void)
{
    static Display *d;
    if (!d) d = XOpenDisplay(NULL);
    return d;
}

/* A window can go away while the tree is walked. */
static int ignore(Display *d, XErrorEvent *e) { return 0; }

static Window find(Display *d, Window w, const char *title, Atom name, Atom utf8)
{
    Atom type;
    int format;
    unsigned long n, after;
    unsigned char *value = NULL;
    if (XGetWindowProperty(d, w, name, 0, 1024, False, utf8, &type, &format, &n, &after, &value) == Success && value) {
        int same = strcmp((char *)value, title) == 0;
        XFree(value);
        if (same) return w;
    }
    Window root, parent, *children = NULL, found = 0;
    unsigned int count = 0;
    if (XQueryTree(d, w, &root, &parent, &children, &count))
        for (unsigned int i = 0; i < count && !found; i++) found = find(d, children[i], title, name, utf8);
    if (children) XFree(children);
    return found;
}

intptr_t FindWindow(const char *className, const char *title)
{
    Display *d = display();
    if (!d || !title) return 0;
    XErrorHandler old = XSetErrorHandler(ignore);
    Window w = find(d, DefaultRootWindow(d), title, XInternAtom(d, "_NET_WM_NAME", False), XInternAtom(d, "UTF8_STRING", False));
    XSync(d, False);
    XSetErrorHandler(old);
    return (intptr_t)w;
}

int PostMessage(intptr_t hwnd, int msg, intptr_t wParam, intptr_t lParam)
{
    Display *d = display();
    if (!d || msg != 0x0010) return 0;
    XEvent e;
    memset(&e, 0, sizeof e);
    e.xclient.type = ClientMessage;
    e.xclient.window = hwnd;
    e.xclient.message_type = XInternAtom(d, "WM_PROTOCOLS", False);
    e.xclient.format = 32;
    e.xclient.data.l[0] = XInternAtom(d, "WM_DELETE_WINDOW", False);
    e.xclient.data.l[1] = CurrentTime;
    XSendEvent(d, hwnd, False, NoEventMask, &e);
    XFlush(d);
    return 1;
}

/* AW_HIDE hides the window, any other flags show it; the animation itself is left out. A control's handle
   under Mono is the client window inside the control's frame window: the frame is what shows or hides. */
int AnimateWindow(intptr_t hwnd, int time, int flags)
{
    Display *d = display();
    Window root, frame, *children = NULL;
    unsigned int count;
    if (!d || !XQueryTree(d, hwnd, &root, &frame, &children, &count)) return 0;
    if (children) XFree(children);
    if (frame == root) frame = hwnd;
    if (flags & 0x00010000) XUnmapWindow(d, frame);
    else XMapRaised(d, frame);
    XFlush(d);
    return 1;
}
