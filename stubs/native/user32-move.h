/*
 * Part of the user32 stand-ins (client-user32.c, ui-user32.c), included by both: Mono's embedding API
 * (its functions are those of the running mono process) and the caption drag that their
 * SendMessage/SendMessageW do for WM_NCLBUTTONDOWN on HTCAPTION (a window dragged by its header).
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

#define WM_NCLBUTTONDOWN 0xA1
#define HTCAPTION 2
#define MOUSEBUTTONS_LEFT 0x100000

/*
 * Only WM_NCLBUTTONDOWN on HTCAPTION, as Windows' move loop does: the window (found
 * through Mono's Control.FromHandle) takes the mouse (Capture) and follows the pointer from where
 * it is at the call, the windows' messages running meanwhile, until Mono sees the left button up.
 * Returns 0, as DefWindowProc does.
 */
static intptr_t MoveByCaption(void *hwnd, unsigned msg, intptr_t wparam)
{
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
