/*
 * Stand-in for the Windows user32.dll calls of lanvaria.UI and lanvaria.Miniphone.UI: the
 * system caret (CreateCaret, DestroyCaret, ShowCaret, HideCaret, SetCaretPos) and PostMessage.
 * Mono's Windows Forms has no system caret and no Win32 message queue to post into, so the
 * caret's owner, place, size and visibility are only kept here (nothing is drawn), and
 * PostMessage reports success. SendMessageW WM_NCLBUTTONDOWN on HTCAPTION (007
 * PictureBoxMovingForm, the activation message box dragged by its header) moves the window with
 * the pointer until the left button is released, then returns, through Mono's Windows Forms as
 * client-user32.c's SendMessage does. Built by build/lanvaria.UI into bin/libui-user32.so (mapped
 * for user32 also by lanvaria.ClientActivation.dll.config).
 */
#include <stdint.h>
#include "user32-move.h"

static struct {
	void *owner;
	void *bitmap;
	int x, y, width, height;
	int shown;
} caret;

int CreateCaret(void *hwnd, void *bitmap, int width, int height)
{
	caret.owner = hwnd;
	caret.bitmap = bitmap;
	caret.width = width;
	caret.height = height;
	caret.shown = 0;
	return 1;
}

int DestroyCaret(void)
{
	caret.owner = 0;
	caret.shown = 0;
	return 1;
}

int ShowCaret(void *hwnd)
{
	if (!caret.owner || (hwnd && hwnd != caret.owner))
		return 0;
	caret.shown = 1;
	return 1;
}

int HideCaret(void *hwnd)
{
	if (!caret.owner || (hwnd && hwnd != caret.owner))
		return 0;
	caret.shown = 0;
	return 1;
}

int SetCaretPos(int x, int y)
{
	if (!caret.owner)
		return 0;
	caret.x = x;
	caret.y = y;
	return 1;
}

int PostMessageW(void *hwnd, unsigned msg, intptr_t wparam, intptr_t lparam)
{
	(void)hwnd; (void)msg; (void)wparam; (void)lparam;
	return 1;
}

int PostMessage(void *hwnd, unsigned msg, intptr_t wparam, intptr_t lparam)
{
	return PostMessageW(hwnd, msg, wparam, lparam);
}

/* SendMessageW: the caption drag of user32-move.h. */
intptr_t SendMessageW(void *hwnd, unsigned msg, intptr_t wparam, intptr_t lparam)
{
	(void)lparam;
	return MoveByCaption(hwnd, msg, wparam);
}
