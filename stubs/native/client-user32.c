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
#include "user32-move.h"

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

/* SendMessage: the caption drag of user32-move.h. */
intptr_t SendMessage(void *hwnd, unsigned msg, intptr_t wparam, intptr_t lparam)
{
	(void)lparam;
	return MoveByCaption(hwnd, msg, wparam);
}
