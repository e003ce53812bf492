/*
 * Exercises the fmMain form through xUnit tests, using a Window wrapper that shows the form,
 * reaches its private controls by reflection, clicks its menu items and answers every modal
 * dialog. Each test writes a small program to a temporary .cod file or opens an example, then
 * steps or runs it. It then compares the command, data and stack lists, the register boxes and the
 * recorded dialog texts with traced expectations. Line numbers in the expected messages count
 * commands from 0.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace VirtualMachine {
    /// <summary>
    /// окно программы, как его видит пользователь: пункты меню, контролы и ответы на диалоги
    /// </summary>
    class Window : IDisposable {
        public fmMain Form = new fmMain();
        // тексты показанных сообщений по порядку
        public List<string> Messages = new List<string>();
        /// <summary>
        /// This is the Windows Forms timer, so Tick runs on the UI thread, including inside the
        /// message loop of a modal dialog that a click has opened.
        /// </summary>
        private Timer fTimer = new Timer();

        public Window() {
            Form.Show();
            // нажимает кнопку по умолчанию в каждом модальном диалоге
            fTimer.Interval = 50;
            fTimer.Tick += delegate {
                // The open forms are copied to an array first, because clicking an accept button
                // closes a form and would change the collection during enumeration.
                foreach ( Form f in Application.OpenForms.Cast<Form>().ToArray() ) {
                    if ( f != Form && f.AcceptButton != null ) {
                        // A form without a private msgbox_text field is still accepted, but it
                        // adds nothing to Messages.
                        FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        if ( text != null ) {
                            Messages.Add((string)text.GetValue(f));
                        }
                        f.AcceptButton.PerformClick();
                    }
                }
            };
            fTimer.Start();
        }

        public T Get<T>( string Name ) {
            // A name that is not a field of fmMain makes GetField return null and the call throw;
            // a wrong T throws on the cast.
            return (T)typeof(fmMain).GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public void Click( string MenuItem, int Times = 1 ) {
            // With Times of zero or less nothing is clicked.
            for ( int i = 0; i < Times; i++ ) {
                Get<MenuItem>(MenuItem).PerformClick();
            }
        }

        public void OpenFile( string FileName ) {
            // The path is set on the form's own OpenFileDialog before miOpen is clicked.
            Get<OpenFileDialog>("ofd").FileName = FileName;
            Click("miOpen");
        }

        // записывает программу в файл .cod и открывает его
        public void Open( params string[] Lines ) {
            // Every call overwrites the same temporary file.
            string FileName = Path.Combine(Path.GetTempPath(), "test.cod");
            File.WriteAllLines(FileName, Lines);
            OpenFile(FileName);
        }

        public string[] Items( string ListBox ) {
            // Items are compared as strings; in lbStack the top of the stack comes first.
            return Get<ListBox>(ListBox).Items.Cast<object>().Select(o => o.ToString()).ToArray();
        }

        public string Text( string TextBox ) {
            return Get<TextBox>(TextBox).Text;
        }

        public void Dispose() {
            // The timer is disposed before the form, so no Tick is left to click dialogs after the
            // form is gone.
            fTimer.Dispose();
            Form.Dispose();
        }
    }

    public class fmMainTests {
        /// <summary>
        /// The expected last message of every run that reaches its end.
        /// </summary>
        const string Done = "Выполнение программы завершено";

        [Fact]
        public void StartShowsWindowWithProcessorDrawing() {
            using ( Window w = new Window() ) {
                Assert.Equal("Виртуальная машина", w.Form.Text);
                Assert.Equal(new[] { "&Файл", "О&тладка" }, w.Form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
                Assert.True(w.Get<ListBox>("lbStack").Visible && w.Get<TextBox>("tbAccumulator").Visible);
                // The bitmap matches the client area, so pixel coordinates are client coordinates
                // and depend on the form's layout.
                using ( Bitmap b = new Bitmap(w.Form.ClientSize.Width, w.Form.ClientSize.Height) ) {
                    w.Form.DrawToBitmap(b, new Rectangle(Point.Empty, b.Size));
                    // верхняя сторона АЛУ
                    Assert.Equal(Color.Black.ToArgb(), b.GetPixel(690, 200).ToArgb());
                }
            }
        }

        [Fact]
        public void OpenFillsCommandAndDataMemory() {
            using ( Window w = new Window() ) {
                w.Open("LIT 1", "NOP");
                Assert.Equal(new[] { "LIT 1", "NOP" }, w.Items("lbCommand"));
                // Opening a program fills all VolumeOfMemory data cells with zero and resets the
                // command register to 0.
                Assert.Equal(Enumerable.Repeat("0", VirtualMachine.VolumeOfMemory), w.Items("lbData"));
                Assert.Equal("0", w.Text("tbRegOfCommand"));

                // файл пропадает после того, как выбран в диалоге
                string FileName = Path.Combine(Path.GetTempPath(), "absent.cod");
                File.WriteAllText(FileName, "NOP");
                // FileOk fires after the dialog accepts the name and before the form reads the
                // file.
                w.Get<OpenFileDialog>("ofd").FileOk += delegate { File.Delete(FileName); };
                w.OpenFile(FileName);
                Assert.Equal(new[] { "Файл не найден!" }, w.Messages);
            }
        }

        [Fact]
        public void StepRunsOneCommandAndShowsState() {
            using ( Window w = new Window() ) {
                // Step one: LIT 7 pushes 7 and moves the register from 0 to 1; step two: STO 2
                // pops 7 into cell 2.
                w.Open("LIT 7", "STO 2", "NOP");
                w.Click("miStep");
                Assert.Equal("1", w.Text("tbRegOfCommand"));
                Assert.Equal(1, w.Get<ListBox>("lbCommand").SelectedIndex);
                Assert.Equal(new[] { "7" }, w.Items("lbStack"));
                w.Click("miStep");
                Assert.Equal("7", w.Items("lbData")[2]);
                Assert.Empty(w.Items("lbStack"));
                // NOP has not run yet, so the end-of-run message has not appeared.
                Assert.Empty(w.Messages);
            }
        }

        [Fact]
        public void RunResetsAndRunsExampleToItsEnd() {
            using ( Window w = new Window() ) {
                // The example is found four folders above the test output folder; the expected
                // values come from its contents.
                w.OpenFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../examples/sum.cod"));
                w.Click("miStep", 2);
                // After two manual steps Run must still give the full end state, so Run starts
                // over from command 0; the register returns to 0 at the end.
                w.Click("miRun");
                Assert.Equal(new[] { Done }, w.Messages);
                Assert.Equal("5", w.Items("lbData")[0]);
                Assert.Equal("3", w.Text("tbAccumulator"));
                Assert.Empty(w.Items("lbStack"));
                Assert.Equal("0", w.Text("tbRegOfCommand"));
            }
        }

        [Fact]
        public void ExitClosesWindow() {
            using ( Window w = new Window() ) {
                w.Click("miExit");
                Assert.True(w.Form.IsDisposed);
            }
        }

        [Fact]
        public void MemoryCommands() {
            using ( Window w = new Window() ) {
                // Trace: cell 3 gets 5 and the stack empties, LOAD 3 pushes 5 back, LIT -2 is
                // pushed on top, so the stack reads -2 then 5.
                w.Open("LIT 5", "STO 3", "LOAD 3", "LIT -2");
                w.Click("miRun");
                Assert.Equal("5", w.Items("lbData")[3]);
                Assert.Equal(new[] { "-2", "5" }, w.Items("lbStack"));
            }
        }

        [Fact]
        public void ArithmeticCommands() {
            using ( Window w = new Window() ) {
                w.Open("LIT 9", "LIT 0", "DIV", "LIT 7", "LIT 2", "SUB", "STO 0", "LIT 7", "LIT 2", "DIV", "STO 1",
                    "LIT 3", "LIT 4", "MUL", "STO 2", "LIT 3", "LIT 4", "ADD", "STO 3");
                w.Click("miRun");
                Assert.Equal(new[] { "5", "3", "12", "7" }, w.Items("lbData").Take(4));
                Assert.Equal("4", w.Text("tbAccumulator"));
                Assert.Equal(new[] { "Деление на ноль в строке 2!", Done }, w.Messages);
            }
        }

        [Fact]
        public void LogicCommands() {
            using ( Window w = new Window() ) {
                // Logic results are 1 or -1, not bitwise: 1 XOR -1 gives 1 where bitwise XOR would
                // give -2, 1 XOR 1 gives -1, and NOT 1 gives -1; NOL pushes 0 over the 1 without
                // popping it.
                w.Open("LIT 1", "LIT -1", "XOR", "STO 0", "LIT 1", "LIT 1", "XOR", "STO 1",
                    "LIT 0", "LIT 1", "XOR", "STO 2", "LIT 1", "LIT -1", "AND", "STO 3",
                    "LIT 1", "LIT -1", "OR", "STO 4", "LIT 1", "NOT", "STO 5", "LIT 1", "NOL", "NOP");
                w.Click("miRun");
                Assert.Equal(new[] { "1", "-1", "1", "-1", "1", "-1" }, w.Items("lbData").Take(6));
                Assert.Equal(new[] { "0", "1" }, w.Items("lbStack"));
                Assert.Equal(new[] { Done }, w.Messages);
            }
        }

        // номер команды после условного перехода на команду 4 из команды 2
        static string Jump( string Command, int Below, int Top ) {
            // Below is pushed first and Top second; the jump at command 2 targets 4, so the result
            // is 4 when the jump is taken and 3 when it is not.
            using ( Window w = new Window() ) {
                w.Open("LIT " + Below, "LIT " + Top, Command + " 4", "NOP", "NOP");
                w.Click("miStep", 3);
                // The comparison pops both operands whether or not it jumps.
                Assert.Empty(w.Items("lbStack"));
                return w.Text("tbRegOfCommand");
            }
        }

        [Fact]
        public void ControlCommands() {
            using ( Window w = new Window() ) {
                // JMP 2 skips LIT 1, so the stack stays empty.
                w.Open("JMP 2", "LIT 1", "NOP");
                w.Click("miStep");
                Assert.Equal("2", w.Text("tbRegOfCommand"));
                w.Click("miStep");
                Assert.Empty(w.Items("lbStack"));
                Assert.Equal(new[] { Done }, w.Messages);
            }
            Assert.Equal("4", Jump("JEQ", 4, 4));
            Assert.Equal("3", Jump("JNE", 4, 4));
            // JLT with Below 5 and Top 3 jumps while JGT does not, so the conditions test Top
            // against Below.
            Assert.Equal("4", Jump("JLT", 5, 3));
            Assert.Equal("4", Jump("JLE", 3, 3));
            Assert.Equal("3", Jump("JGT", 5, 3));
            Assert.Equal("4", Jump("JGE", 3, 3));
        }

        [Fact]
        public void DiagnosticsNameLineAndRunGoesOn() {
            using ( Window w = new Window() ) {
                w.Open("FOO", "LIT", "LIT x", "LIT 1", "ADD", "JMP 9", "STO 0");
                w.Click("miRun");
                Assert.Equal(new[] {
                    "Неизвестная команда: FOO",
                    "Отсутствует или неправильный параметр в строке 1 у команды LIT",
                    "Отсутствует или неправильный параметр в строке 2 у команды LIT",
                    "Недостаточно операндов в стеке для выполнения команды в строке 4!",
                    "Номер команды на которую необходимо перейти в строке 5 выходит за пределы программы!",
                    Done }, w.Messages);
                Assert.Equal("1", w.Items("lbData")[0]);
            }
        }

        [Fact]
        public void ErrorPathsOfOperandsParametersAndJumps() {
            using ( Window w = new Window() ) {
                w.Open("STO 0", "NOT", "LIT 2", "JEQ 0", "LOAD 128", "NOT", "LIT -2", "JEQ 9");
                w.Click("miRun");
                Assert.Equal(new[] {
                    "Отсутствует или неправильный параметр в строке 0 у команды STO",
                    "Недостаточно операндов в стеке для выполнения команды в строке 1!",
                    "Недостаточно операндов в стеке для выполнения команды в строке 3!",
                    "Отсутствует или неправильный параметр в строке 4 у команды LOAD",
                    "Номер команды на которую необходимо перейти в строке 7 выходит за пределы программы!",
                    Done }, w.Messages);
                Assert.Equal("-2", w.Text("tbAccumulator"));
            }
        }
    }
}
