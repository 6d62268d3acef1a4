/*
 * Stand-in for Windows' user32.dll: the calls that WindowsApiService declares, done on the X
 * windows of the display. Mono loads it for "user32.dll" as libuser32.so.
 *
 * Handles are Control.Handle ids. Mono draws each control as two X windows: a frame, and inside it
 * the window whose id is the handle; a child control's frame is an X child of its parent's handle
 * window. So a handle's parent is the X parent of its frame, and a handle's children are the first
 * X children of the frames inside it. With no display every call answers 0.
 * One connection of its own, behind a lock, so any thread may call it.
 */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int x, y; } POINT;
typedef int (*ENUMPROC)(Window, long);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *dpy;
static int (*previous_handler)(Display *, XErrorEvent *);

static int on_error(Display *display, XErrorEvent *event)
{
    if (display == dpy)
        return 0;
    return previous_handler ? previous_handler(display, event) : 0;
}

static int begin(void)
{
    pthread_mutex_lock(&lock);
    if (!dpy)
        dpy = XOpenDisplay(NULL);
    if (!dpy) {
        pthread_mutex_unlock(&lock);
        return 0;
    }
    previous_handler = XSetErrorHandler(on_error);
    return 1;
}

static void end(void)
{
    XSync(dpy, False);
    XSetErrorHandler(previous_handler);
    pthread_mutex_unlock(&lock);
}

/* The X children of a window, topmost first, as Windows lists them. */
static int children(Window w, Window **list)
{
    Window root, parent, *kids = NULL;
    unsigned int count = 0, i;
    *list = NULL;
    if (!XQueryTree(dpy, w, &root, &parent, &kids, &count))
        return 0;
    *list = malloc((count + 1) * sizeof(Window));
    for (i = 0; i < count; i++)
        (*list)[i] = kids[count - 1 - i];
    if (kids)
        XFree(kids);
    return (int)count;
}

static Window xparent(Window w)
{
    Window root, parent = 0, *kids = NULL;
    unsigned int count;
    if (!w || !XQueryTree(dpy, w, &root, &parent, &kids, &count))
        return 0;
    if (kids)
        XFree(kids);
    return parent;
}

/* The handle window inside a frame: its bottom X child, or the window itself when it has none. */
static Window handle_in(Window frame)
{
    Window *list;
    int count = children(frame, &list);
    Window handle = count > 0 ? list[count - 1] : frame;
    free(list);
    return handle;
}

static Window parent_handle(Window w)
{
    Window frame = xparent(w);
    return frame ? xparent(frame) : 0;
}

/* The window's title: on the handle window itself, or else on its frame. */
static char *title_of(Window w)
{
    Window ws[2];
    int i;
    ws[0] = w;
    ws[1] = xparent(w);
    for (i = 0; i < 2; i++) {
        XTextProperty property;
        char **names;
        int count;
        if (!ws[i])
            continue;
        if (XGetTextProperty(dpy, ws[i], &property, XInternAtom(dpy, "_NET_WM_NAME", False)) ||
            XGetWMName(dpy, ws[i], &property)) {
            char *title = NULL;
            if (property.value && Xutf8TextPropertyToTextList(dpy, &property, &names, &count) >= Success && count > 0) {
                title = strdup(names[0]);
                XFreeStringList(names);
            }
            if (property.value)
                XFree(property.value);
            if (title)
                return title;
        }
    }
    return strdup("");
}

static void collect(Window parent, Window **list, int *count, int *size)
{
    Window *frames;
    int n = children(parent, &frames), i;
    for (i = 0; i < n; i++) {
        Window handle = handle_in(frames[i]);
        if (*count == *size) {
            *size = *size * 2 + 16;
            *list = realloc(*list, *size * sizeof(Window));
        }
        (*list)[(*count)++] = handle;
        if (handle != frames[i])
            collect(handle, list, count, size);
    }
    free(frames);
}

Window GetAncestor(Window w, unsigned int flags)
{
    Window result = 0, root, frame, parent;
    if (!begin())
        return 0;
    root = DefaultRootWindow(dpy);
    if (flags == 1) {
        result = parent_handle(w);
    } else if (flags == 2) {
        for (result = w; (frame = xparent(result)) && frame != root &&
                         (parent = xparent(frame)) && parent != root;)
            result = parent;
    }
    end();
    return result;
}

Window FindWindowEx(Window parent, Window after, const char *class_name, const char *title)
{
    Window result = 0, *frames;
    int count, i, passed = after == 0;
    (void)class_name;
    if (!begin())
        return 0;
    count = children(parent ? parent : DefaultRootWindow(dpy), &frames);
    for (i = 0; i < count && !result; i++) {
        Window handle = handle_in(frames[i]);
        if (!passed) {
            passed = handle == after;
            continue;
        }
        char *text = title_of(handle);
        if (!title || strcmp(text, title) == 0)
            result = handle;
        free(text);
    }
    free(frames);
    end();
    return result;
}

Window GetWindow(Window w, unsigned int command)
{
    Window result = 0, *frames;
    int count;
    if (command != 5 || !begin())
        return 0;
    count = children(w, &frames);
    if (count > 0)
        result = handle_in(frames[0]);
    free(frames);
    end();
    return result;
}

/* Minimising: the window's frame is unmapped. */
int CloseWindow(Window w)
{
    Window frame;
    if (!begin())
        return 0;
    frame = xparent(w);
    if (frame)
        XUnmapWindow(dpy, frame);
    end();
    return frame != 0;
}

unsigned int RegisterWindowMessage(const char *name)
{
    Atom atom;
    if (!begin())
        return 0;
    atom = XInternAtom(dpy, name, False);
    end();
    return (unsigned int)atom;
}

int PostMessage(Window w, unsigned int message, int wparam, int lparam)
{
    (void)message; (void)wparam; (void)lparam;
    return w != 0;
}

int GetWindowRect(Window w, RECT *rect)
{
    XWindowAttributes attributes;
    Window child;
    int ok = 0;
    memset(rect, 0, sizeof(RECT));
    if (!begin())
        return 0;
    if (XGetWindowAttributes(dpy, w, &attributes) &&
        XTranslateCoordinates(dpy, w, DefaultRootWindow(dpy), 0, 0, &rect->left, &rect->top, &child)) {
        rect->right = rect->left + attributes.width;
        rect->bottom = rect->top + attributes.height;
        ok = 1;
    }
    end();
    return ok;
}

int GetCursorPos(POINT *point)
{
    Window root, child;
    int wx, wy, ok;
    unsigned int mask;
    memset(point, 0, sizeof(POINT));
    if (!begin())
        return 0;
    ok = XQueryPointer(dpy, DefaultRootWindow(dpy), &root, &child, &point->x, &point->y, &wx, &wy, &mask);
    end();
    return ok;
}

int ScreenToClient(Window w, POINT *point)
{
    Window child;
    int ok;
    if (!begin())
        return 0;
    ok = XTranslateCoordinates(dpy, DefaultRootWindow(dpy), w, point->x, point->y, &point->x, &point->y, &child);
    end();
    return ok;
}

/*
 * Moves the child's frame into the new parent's handle window, where it keeps its position.
 * Mono takes a control with no parent control for a top-level window, whose place it reads from
 * the screen less the frame's _NET_FRAME_EXTENTS; the new parent's screen offset goes there, so the
 * control's Left and Top stay counted from the new parent, as on Windows.
 */
Window SetParent(Window child, Window new_parent)
{
    XWindowAttributes attributes;
    Window frame, previous = 0, ignored;
    int x = 0, y = 0;
    if (!begin())
        return 0;
    frame = xparent(child);
    if (frame && XGetWindowAttributes(dpy, frame, &attributes)) {
        long extents[4];
        previous = xparent(frame);
        XTranslateCoordinates(dpy, new_parent, DefaultRootWindow(dpy), 0, 0, &x, &y, &ignored);
        extents[0] = x;
        extents[1] = 0;
        extents[2] = y;
        extents[3] = 0;
        XChangeProperty(dpy, frame, XInternAtom(dpy, "_NET_FRAME_EXTENTS", False), XA_CARDINAL, 32,
                        PropModeReplace, (unsigned char *)extents, 4);
        XReparentWindow(dpy, frame, new_parent, attributes.x, attributes.y);
    }
    end();
    return previous;
}

int EnumChildWindows(Window parent, ENUMPROC callback, long lparam)
{
    Window *list = NULL;
    int count = 0, size = 0, i;
    if (!begin())
        return 0;
    collect(parent, &list, &count, &size);
    end();
    for (i = 0; i < count && callback(list[i], lparam); i++)
        ;
    free(list);
    return count > 0;
}

int GetWindowTextLength(Window w)
{
    char *text;
    int length;
    if (!begin())
        return 0;
    text = title_of(w);
    end();
    length = (int)strlen(text);
    free(text);
    return length;
}

int GetWindowText(Window w, char *buffer, int size)
{
    char *text;
    if (size <= 0 || !begin())
        return 0;
    text = title_of(w);
    end();
    strncpy(buffer, text, size - 1);
    buffer[size - 1] = 0;
    free(text);
    return (int)strlen(buffer);
}

int IsWindowVisible(Window w)
{
    XWindowAttributes attributes;
    int visible;
    if (!begin())
        return 0;
    visible = XGetWindowAttributes(dpy, w, &attributes) && attributes.map_state == IsViewable;
    end();
    return visible;
}

/* Window styles mean nothing to X: they read as none and are not kept. */
int GetWindowLong(Window w, int index)
{
    (void)w; (void)index;
    return 0;
}

int SetWindowLong(Window w, int index, int value)
{
    (void)w; (void)index; (void)value;
    return 0;
}
