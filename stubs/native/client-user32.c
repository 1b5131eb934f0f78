/*
 * Stand-in for the Windows user32.dll calls of lanvaria.Client: the notice popup (016
 * lanvariaPopupForm.ShowNoActive): ShowWindow. Under Mono a window handle belongs to Mono's own
 * Windows Forms, so the window is shown or hidden through it: Control.FromHandle(hWnd).Visible,
 * called with Mono's embedding API (its functions are those of the running mono process), in the
 * calling thread's application domain.
 * Returns whether the window was visible before, as ShowWindow does. SW_SHOWNOACTIVATE and SW_SHOWNA
 * leave the keyboard focus in the window that had it (Mono's Form focuses a form it shows), through
 * Mono's XplatUI: on the control that had it, else on its form.
 * SendMessage WM_NCLBUTTONDOWN on HTCAPTION (016 PictureBoxMovingForm, a window dragged by its
 * header) moves the window with the pointer until the left button is released, then returns.
 * Built by build/lanvaria.Client into bin/libclient-user32.so, mapped by lanvaria.Client.dll.config.
 */
#include <stdint.h>
#include <stddef.h>
#include <unistd.h>

typedef struct _Mono Mono;
extern Mono *mono_assembly_name_new(const char *name);
extern Mono *mono_assembly_loaded(Mono *aname);
extern Mono *mono_assembly_get_image(Mono *assembly);
extern Mono *mono_class_from_name(Mono *image, const char *name_space, const char *name);
extern Mono *mono_class_get_method_from_name(Mono *klass, const char *name, int param_count);
extern Mono *mono_runtime_invoke(Mono *method, void *obj, void **params, Mono **exc);
extern void *mono_object_unbox(Mono *obj);

#define SW_HIDE 0
#define SW_SHOWNOACTIVATE 4
#define SW_SHOWNA 8

int ShowWindow(void *hwnd, int cmdshow)
{
	/* Called from a managed thread (the popup's): Mono's calls run in its current domain. */
	Mono *aname = mono_assembly_name_new("System.Windows.Forms");
	Mono *assembly = aname ? mono_assembly_loaded(aname) : NULL;
	if (!assembly)
		return 0;
	Mono *control = mono_class_from_name(mono_assembly_get_image(assembly), "System.Windows.Forms", "Control");
	Mono *exc = NULL;
	void *args[1] = { &hwnd };
	Mono *ctl = mono_runtime_invoke(mono_class_get_method_from_name(control, "FromHandle", 1), NULL, args, &exc);
	if (!ctl || exc)
		return 0;
	Mono *was = mono_runtime_invoke(mono_class_get_method_from_name(control, "get_Visible", 0), ctl, NULL, &exc);
	int visible = (was && !exc) ? *(uint8_t *)mono_object_unbox(was) : 0;
	uint8_t show = cmdshow != SW_HIDE;
	Mono *xplat = mono_class_from_name(mono_assembly_get_image(assembly), "System.Windows.Forms", "XplatUI");
	Mono *focus = cmdshow == SW_SHOWNOACTIVATE || cmdshow == SW_SHOWNA ? mono_runtime_invoke(mono_class_get_method_from_name(xplat, "GetFocus", 0), NULL, NULL, &exc) : NULL;
	/* GetFocus gives the focused control's client window; SetFocus takes a control's handle. */
	args[0] = focus && !exc ? mono_object_unbox(focus) : NULL;
	Mono *had = args[0] ? mono_runtime_invoke(mono_class_get_method_from_name(control, "FromChildHandle", 1), NULL, args, &exc) : NULL;
	args[0] = &show;
	mono_runtime_invoke(mono_class_get_method_from_name(control, "set_Visible", 1), ctl, args, &exc);
	/* Its form first, as the control may be disabled (a pressed button) and refuse the focus. */
	Mono *form = had && !exc ? mono_runtime_invoke(mono_class_get_method_from_name(control, "FindForm", 0), had, NULL, &exc) : NULL;
	Mono *back[2] = { form, had };
	for (int i = 0; i < 2; i++)
	{
		Mono *handle = back[i] && !exc ? mono_runtime_invoke(mono_class_get_method_from_name(control, "get_Handle", 0), back[i], NULL, &exc) : NULL;
		args[0] = handle && !exc ? mono_object_unbox(handle) : NULL;
		if (args[0])
			mono_runtime_invoke(mono_class_get_method_from_name(xplat, "SetFocus", 1), NULL, args, &exc);
	}
	return visible;
}

/*
 * BringWindowToTop (the settings' log page raises its window around its dialog): the window
 * is brought to the front through Mono's Control.BringToFront. Returns whether it was found.
 */
int BringWindowToTop(void *hwnd)
{
	Mono *aname = mono_assembly_name_new("System.Windows.Forms");
	Mono *assembly = aname ? mono_assembly_loaded(aname) : NULL;
	if (!assembly)
		return 0;
	Mono *control = mono_class_from_name(mono_assembly_get_image(assembly), "System.Windows.Forms", "Control");
	Mono *exc = NULL;
	void *args[1] = { &hwnd };
	Mono *ctl = mono_runtime_invoke(mono_class_get_method_from_name(control, "FromHandle", 1), NULL, args, &exc);
	if (!ctl || exc)
		return 0;
	mono_runtime_invoke(mono_class_get_method_from_name(control, "BringToFront", 0), ctl, NULL, &exc);
	return exc == NULL;
}

#define WM_NCLBUTTONDOWN 0xA1
#define HTCAPTION 2
#define MOUSEBUTTONS_LEFT 0x100000

/*
 * SendMessage: only WM_NCLBUTTONDOWN on HTCAPTION, as Windows' move loop does: the window (found
 * through Mono's Control.FromHandle) takes the mouse (Capture) and follows the pointer from where
 * it is at the call, the windows' messages running meanwhile, until Mono sees the left button up.
 * Returns 0, as DefWindowProc does.
 */
intptr_t SendMessage(void *hwnd, unsigned msg, intptr_t wparam, intptr_t lparam)
{
	(void)lparam;
	Mono *aname = msg == WM_NCLBUTTONDOWN && wparam == HTCAPTION ? mono_assembly_name_new("System.Windows.Forms") : NULL;
	Mono *assembly = aname ? mono_assembly_loaded(aname) : NULL;
	if (!assembly)
		return 0;
	Mono *control = mono_class_from_name(mono_assembly_get_image(assembly), "System.Windows.Forms", "Control");
	Mono *application = mono_class_from_name(mono_assembly_get_image(assembly), "System.Windows.Forms", "Application");
	Mono *exc = NULL;
	void *args[1] = { &hwnd };
	Mono *ctl = mono_runtime_invoke(mono_class_get_method_from_name(control, "FromHandle", 1), NULL, args, &exc);
	if (!ctl || exc)
		return 0;
	Mono *position = mono_class_get_method_from_name(control, "get_MousePosition", 0);
	Mono *buttons = mono_class_get_method_from_name(control, "get_MouseButtons", 0);
	int start[2], at[2], place[2];
	int *p = mono_object_unbox(mono_runtime_invoke(position, NULL, NULL, &exc));
	start[0] = p[0]; start[1] = p[1];
	p = mono_object_unbox(mono_runtime_invoke(mono_class_get_method_from_name(control, "get_Location", 0), ctl, NULL, &exc));
	place[0] = p[0]; place[1] = p[1];
	uint8_t capture = 1;
	args[0] = &capture;
	mono_runtime_invoke(mono_class_get_method_from_name(control, "set_Capture", 1), ctl, args, &exc);
	/* The place is taken after the messages ran, so the pointer's last move before the release counts. */
	do
	{
		mono_runtime_invoke(mono_class_get_method_from_name(application, "DoEvents", 0), NULL, NULL, &exc);
		usleep(10000);
		p = mono_object_unbox(mono_runtime_invoke(position, NULL, NULL, &exc));
		at[0] = place[0] + p[0] - start[0]; at[1] = place[1] + p[1] - start[1];
		args[0] = at;
		mono_runtime_invoke(mono_class_get_method_from_name(control, "set_Location", 1), ctl, args, &exc);
	} while (!exc && (*(int *)mono_object_unbox(mono_runtime_invoke(buttons, NULL, NULL, &exc)) & MOUSEBUTTONS_LEFT));
	capture = 0;
	args[0] = &capture;
	mono_runtime_invoke(mono_class_get_method_from_name(control, "set_Capture", 1), ctl, args, &exc);
	return 0;
}
