using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using lanvaria.UI;
using lanvaria.UI.Classes;
using lanvaria.UI.Components;
using Xunit;

namespace UI.Tests
{
    /// <summary>
    /// The lanvaria.UI controls, each placed on a shown form as a client screen places them.
    /// </summary>
    public class TextEditorTests
    {
        static void OnForm(Control control, Action body)
        {
            Ui.OnThread(() =>
            {
                using (var form = new Form())
                {
                    control.Bounds = new Rectangle(5, 5, 300, 150);
                    form.Controls.Add(control);
                    form.Show();
                    Application.DoEvents();
                    body();
                }
            });
        }

        [Fact]
        public void TextBoxesTakeTypedValuesAndReportChangingAndChanged()
        {
            foreach (var box in new OTextBox[] { new OTextBox(), new OPassBox(), new OComboBox(), new OSpinEdit() })
            {
                var changing = new List<string>();
                var changed = new List<string>();
                box.EditValueChanging += (s, e) => changing.Add(e.OldValue + ">" + e.NewValue);
                box.EditValueChanged += (s, e) => changed.Add(e.NewValue);
                OnForm(box, () =>
                {
                    box.Text = box is OSpinEdit ? "4" : "a";
                    box.SelectionStart = 1;
                    Ui.Type(box, "2");
                });
                string first = box is OSpinEdit ? "4" : "a";
                Assert.Equal(first + "2", box.Text);
                Assert.Equal(new[] { first + ">" + first + "2" }, changing);
                Assert.Equal(new[] { first + "2" }, changed);
            }
        }

        [Fact]
        public void CancelledChangingKeepsTheTextAndSpinEditRefusesLetters()
        {
            var box = new OTextBox();
            box.EditValueChanging += (s, e) => e.Cancel = e.NewValue.Contains("!");
            var spin = new OSpinEdit();
            OnForm(box, () =>
            {
                Ui.Type(box, "ok!");
                Ui.Type(spin, "1x2");
            });
            Assert.Equal("ok", box.Text);
            Assert.Equal("120", spin.Text);
        }

        [Fact]
        public void MultilineEditorEditsUndoesAndHighlightsKeywords()
        {
            var editor = new OMultilineEditor { Keywords = new SQLKeywords() };
            string typed = null, undone = null;
            StrMeasure_CLight[] lights = null;
            OnForm(editor, () =>
            {
                editor.MultilineText = "from t";
                Ui.Type(editor, "select a ");
                typed = editor.MultilineText;
                editor.ActionCancel();
                undone = editor.MultilineText;
                editor.MultilineText = "select a from t";
                lights = StrMeasure_CLight.Of(editor);
            });
            Assert.Equal("select a from t", typed);
            Assert.Equal("from t", undone);
            var select = lights.First(l => l.Index == 0);
            Assert.Equal(6, select.Count);
            Assert.NotEqual(editor.ForeColor.ToArgb(), select.Color.ToArgb());
            Assert.Contains(lights, l => l.Index == 9 && l.Count == 4 && l.Color == select.Color);
            Assert.DoesNotContain(lights, l => l.Index == 7);
        }

        [Fact]
        public void LanvariaKeywordsColourFunctionNames()
        {
            var editor = new OMultilineEditor { Keywords = new LanvariaKeywords() };
            StrMeasure_CLight[] lights = null;
            OnForm(editor, () =>
            {
                editor.MultilineText = "x + round(y)";
                lights = StrMeasure_CLight.Of(editor);
            });
            var round = lights.First(l => l.Index == 4);
            Assert.Equal(5, round.Count);
            Assert.NotEqual(lights.First(l => l.Index == 9).Color, round.Color);
            Assert.DoesNotContain(lights, l => l.Index == 0);
        }

        [Fact]
        public void MultilineEditorRightArrowPassesATrailingCarriageReturn()
        {
            var editor = new OMultilineEditor();
            int caret = -1;
            OnForm(editor, () =>
            {
                editor.MultilineText = "ab\r";
                editor.SelectionStart = 2;
                var msg = new Message();
                Ui.Call(editor, "ProcessCmdKey", msg, Keys.Right);
                caret = editor.SelectionStart;
            });
            Assert.Equal(3, caret);
        }

        [Fact]
        public void SpinEditWithNoLowerBoundLeavesWithOnlyAMinusTyped()
        {
            var spin = new OSpinEdit { MinValue = null };
            string text = null;
            OnForm(spin, () =>
            {
                spin.SelectionStart = 0;
                spin.SelectionLength = spin.Text.Length;
                Ui.Type(spin, "-");
                Ui.Call(spin, "OnLeave", EventArgs.Empty);
                text = spin.Text;
            });
            Assert.Equal("-", text);
        }

        /// <summary>
        /// Routes the context menu's commands to the editor without showing the menu, whose
        /// tracking would hold the test's thread.
        /// </summary>
        class Target : ITextEditor
        {
            public OMultilineEditor Editor;
            public bool ReadOnly => Editor.ReadOnly;
            public bool AllowCopy => Editor.AllowCopy;
            public void ActionCancel() => Editor.ActionCancel();
            public void ActionCut() => Editor.ActionCut();
            public void ActionCopy() => Editor.ActionCopy();
            public void ActionCopyAll() => Editor.ActionCopyAll();
            public void ActionPaste() => Editor.ActionPaste();
            public void ActionDelete() => Editor.ActionDelete();
            public void ActionSelectAll() => Editor.ActionSelectAll();
            public void ActionLayout() => Editor.ActionLayout();
        }

        [Fact]
        public void ContextMenuCutsCopiesAndPastes()
        {
            var editor = new OMultilineEditor();
            var target = new Target { Editor = editor };
            string afterCut = null, clip = null, afterPaste = null;
            bool cutEnabled = false;
            OnForm(editor, () =>
            {
                var menu = (ContextMenu)typeof(CTextEditorContextMenu).GetProperty("menu", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
                Action<int> show = item =>
                {
                    CTextEditorContextMenu.Show(new CTextEditorContextMenu.CContextMenuParams(target, Point.Empty, editor.MultilineText, editor.SelectionStart, editor.SelectionLength, false));
                    if (item == 2) cutEnabled = menu.MenuItems[2].Enabled;
                    menu.MenuItems[item].PerformClick();
                };
                // Mono gives no data object for an empty clipboard, where Windows gives an empty one.
                Clipboard.SetDataObject("seed", true);
                editor.MultilineText = "one two";
                editor.SelectionStart = 0; editor.SelectionLength = 4;
                show(3);
                clip = Clipboard.GetDataObject().GetData(typeof(string)) as string;
                show(2);
                afterCut = editor.MultilineText;
                editor.SelectionStart = 3; editor.SelectionLength = 0;
                show(5);
                afterPaste = editor.MultilineText;
            });
            Assert.Equal("one ", clip);
            Assert.True(cutEnabled);
            Assert.Equal("two", afterCut);
            Assert.Equal("twoone ", afterPaste);
        }

        [Fact]
        public void LinkTextDrawsItsHtmlAndReportsTheClickedLink()
        {
            var bitmap = new Bitmap(300, 60);
            var link = new CStatic.LinkText
            {
                Graphics = Graphics.FromImage(bitmap),
                Font = new Font("Arial", 12f, GraphicsUnit.Pixel),
                HTMLOnly = true,
                Rectangle = new Rectangle(0, 0, 300, 60),
                Text = "<b>Go</b> <a href='http://127.0.0.1/x' title='X'>there</a>"
            };
            link.Graphics.Clear(Color.White);
            link.Draw();
            string href = "", title = "";
            var hits = Enumerable.Range(0, 300).Where(x => link.IsLink(x, 6, ref href, ref title)).ToList();
            link.IsLink(hits.First(), 6, ref href, ref title);
            Assert.Equal("http://127.0.0.1/x", href);
            Assert.Equal("X", title);
            Assert.False(link.IsLink(2, 6, ref href, ref title));
            Assert.Contains(Enumerable.Range(0, 20), x => bitmap.GetPixel(x, 8).R < 128);
            Assert.Contains(hits, x => Enumerable.Range(0, 20).Any(y => bitmap.GetPixel(x, y).B > bitmap.GetPixel(x, y).R + 40));
        }

        [Fact]
        public void LangLoadsALanguageFileAndLooksUpKeys()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<languagefile language='Test' rating='3'><node name='Main'><item key='Title'>Hello</item></node></languagefile>");
            try
            {
                Assert.True(Lang.InitFrom(file));
                Assert.Equal("Test", Lang.CurrentLanguage.Text);
                Assert.Equal("!Hello", Lang.GetValue("main.title", "x"));
                Assert.Equal("?x", Lang.GetValue("main.none", "x"));
                Assert.False(Lang.InitFrom(file + ".missing"));
                Assert.Equal("?x", Lang.GetValue("main.title", "x"));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void LangSwitchedToAFileWithoutAKeyGivesItsDefault()
        {
            string first = Path.GetTempFileName(), second = Path.GetTempFileName();
            File.WriteAllText(first, "<languagefile language='One'><item key='Title'>Hello</item><item key='Quit'>Exit</item></languagefile>");
            File.WriteAllText(second, "<languagefile language='Two'><item key='Title'>Hallo</item></languagefile>");
            try
            {
                Assert.True(Lang.InitFrom(first));
                Assert.True(Lang.InitFrom(second));
                Assert.Equal("!Hallo", Lang.GetValue("title", "x"));
                Assert.Equal("?x", Lang.GetValue("quit", "x"));
                Assert.True(Lang.InitFrom(first));
                Assert.True(Lang.InitFrom(Lang.GetLanguage(second)));
                Assert.Equal("?x", Lang.GetValue("quit", "x"));
            }
            finally { File.Delete(first); File.Delete(second); }
        }

        [Fact]
        public void ButtonWithRadiusZeroDraws()
        {
            var button = new OButton { Text = "OK", Radius = 0, GradientMinColor = Color.White, GradientMaxColor = Color.White };
            Bitmap drawn = null;
            OnForm(button, () =>
            {
                drawn = new Bitmap(button.Width, button.Height);
                using (var g = Graphics.FromImage(drawn))
                    Ui.Call(button, "OnPaint", new PaintEventArgs(g, button.ClientRectangle));
            });
            Assert.Equal(255, drawn.GetPixel(150, 75).A);
        }

        [Fact]
        public void RadioButtonDrawsItsBoxColor()
        {
            var radio = new ORadioButton { Text = "One", BoxColor = Color.Red };
            Bitmap drawn = null;
            OnForm(radio, () =>
            {
                Ui.Click(radio);
                drawn = new Bitmap(radio.Width, radio.Height);
                using (var g = Graphics.FromImage(drawn))
                    Ui.Call(radio, "OnPaint", new PaintEventArgs(g, radio.ClientRectangle));
            });
            // The centre of the checked dot.
            var dot = drawn.GetPixel(7, radio.Height / 2);
            Assert.True(dot.R > dot.G + 100, dot.ToString());
        }

        [Fact]
        public void LanguagesOfEqualRatingAreAllListed()
        {
            string dir = Path.Combine(Path.GetTempPath(), "langs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                for (int i = 0; i < 20; i++)
                    File.WriteAllText(Path.Combine(dir, i + ".xml"), "<languagefile language='L" + i + "' rating='1'/>");
                Assert.Equal(20, Lang.GetLanguages(dir).Length);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void ButtonsDrawAndClick()
        {
            var button = new OButton { Text = "OK", GradientMinColor = Color.White, GradientMaxColor = Color.Navy };
            var radio = new ORadioButton { Text = "One" };
            int clicks = 0, checks = 0;
            button.Click += (s, e) => clicks++;
            radio.CheckedChanged += (s, e) => checks++;
            Bitmap drawn = null;
            OnForm(button, () =>
            {
                button.Parent.Controls.Add(radio);
                radio.Bounds = new Rectangle(5, 160, 100, 20);
                Ui.Click(button);
                Ui.Click(radio);
                Ui.Click(radio);
                drawn = new Bitmap(button.Width, button.Height);
                using (var g = Graphics.FromImage(drawn))
                    Ui.Call(button, "OnPaint", new PaintEventArgs(g, button.ClientRectangle));
            });
            Assert.Equal(1, clicks);
            Assert.Equal(1, checks);
            Assert.True(radio.Checked);
            // White at the top running to navy at the bottom.
            Assert.True(drawn.GetPixel(150, 140).R < drawn.GetPixel(150, 10).R - 100);
        }
    }

    /// <summary>
    /// The editor's colour ranges, as its painting reads them.
    /// </summary>
    class StrMeasure_CLight
    {
        public int Index, Count;
        public Color Color;

        public static StrMeasure_CLight[] Of(OMultilineEditor editor)
        {
            var settings = (CStatic.StrMeasure.CStringSettings)Ui.Field(editor, "settings");
            return settings.Lights.Select(l => new StrMeasure_CLight { Index = l.Index, Count = l.Count, Color = l.Color }).ToArray();
        }
    }
}
