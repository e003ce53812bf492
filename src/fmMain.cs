/*
 * Hosts a window that loads a program text file line by line into a VirtualMachine, then runs it
 * to the end or one command at a time and mirrors the machine's state in list boxes and text
 * boxes. Opening a file fills the command list and a queue with the same lines, builds a new
 * machine from the queue and shows 128 zeroed memory cells. Run and Step both call DoCommand and
 * then ShowVMStat, which reads the instruction index, memory, stack and accumulator back from the
 * machine. A file must be opened before Run or Step does anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.IO;

namespace VirtualMachine {
    /// <summary>
    /// оболочка для презентации
    /// </summary>
    public class fmMain : System.Windows.Forms.Form {
        // контролы формы
        private System.Windows.Forms.ListBox lbCommand;
        private System.Windows.Forms.ListBox lbData;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbRegOfCommand;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ListBox lbStack;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tbAccumulator;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem miFile;
        private System.Windows.Forms.MenuItem miOpen;
        private System.Windows.Forms.MenuItem miFileSeparator;
        private System.Windows.Forms.MenuItem miExit;
        private System.Windows.Forms.MenuItem miDebug;
        private System.Windows.Forms.MenuItem miRun;
        private System.Windows.Forms.MenuItem miDebugSeparator;
        private System.Windows.Forms.MenuItem miStep;
        /// <summary>
        /// Offers only .cod files; each line of the chosen file becomes one command.
        /// </summary>
        private System.Windows.Forms.OpenFileDialog ofd;

        // переменная для связи с классом VirtualMachine
        private VirtualMachine vm;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// vm stays null until a file is opened; Run and Step check the command list's item count
        /// instead, and only Open fills that list.
        /// </summary>
        public fmMain() {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if ( disposing ) {
                if ( components != null ) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent() {
            this.lbCommand = new System.Windows.Forms.ListBox();
            this.lbData = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tbRegOfCommand = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.lbStack = new System.Windows.Forms.ListBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tbAccumulator = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.miFile = new System.Windows.Forms.MenuItem();
            this.miOpen = new System.Windows.Forms.MenuItem();
            this.miFileSeparator = new System.Windows.Forms.MenuItem();
            this.miExit = new System.Windows.Forms.MenuItem();
            this.miDebug = new System.Windows.Forms.MenuItem();
            this.miRun = new System.Windows.Forms.MenuItem();
            this.miDebugSeparator = new System.Windows.Forms.MenuItem();
            this.miStep = new System.Windows.Forms.MenuItem();
            this.ofd = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // lbCommand
            // 
            this.lbCommand.Location = new System.Drawing.Point( 16, 136 );
            this.lbCommand.Name = "lbCommand";
            this.lbCommand.Size = new System.Drawing.Size( 160, 407 );
            this.lbCommand.TabIndex = 0;
            // 
            // lbData
            // 
            this.lbData.Location = new System.Drawing.Point( 312, 136 );
            this.lbData.Name = "lbData";
            this.lbData.Size = new System.Drawing.Size( 160, 407 );
            this.lbData.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point( 24, 104 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 100, 16 );
            this.label1.TabIndex = 2;
            this.label1.Text = "Память команд";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point( 344, 112 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 100, 16 );
            this.label2.TabIndex = 3;
            this.label2.Text = "Память данных";
            // 
            // tbRegOfCommand
            // 
            this.tbRegOfCommand.Location = new System.Drawing.Point( 192, 160 );
            this.tbRegOfCommand.Name = "tbRegOfCommand";
            this.tbRegOfCommand.TabIndex = 4;
            this.tbRegOfCommand.Text = "";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point( 192, 136 );
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size( 100, 16 );
            this.label3.TabIndex = 5;
            this.label3.Text = "Регистр команд";
            // 
            // lbStack
            // 
            this.lbStack.Location = new System.Drawing.Point( 496, 56 );
            this.lbStack.Name = "lbStack";
            this.lbStack.Size = new System.Drawing.Size( 160, 472 );
            this.lbStack.TabIndex = 8;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point( 496, 32 );
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size( 32, 16 );
            this.label5.TabIndex = 9;
            this.label5.Text = "Стек";
            // 
            // tbAccumulator
            // 
            this.tbAccumulator.Location = new System.Drawing.Point( 728, 72 );
            this.tbAccumulator.Name = "tbAccumulator";
            this.tbAccumulator.Size = new System.Drawing.Size( 112, 20 );
            this.tbAccumulator.TabIndex = 10;
            this.tbAccumulator.Text = "";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point( 728, 48 );
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size( 100, 16 );
            this.label6.TabIndex = 11;
            this.label6.Text = "Аккумулятор";
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] {
                                                                                        this.miFile,
                                                                                        this.miDebug} );
            // 
            // miFile
            // 
            this.miFile.Index = 0;
            this.miFile.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] {
                                                                                       this.miOpen,
                                                                                       this.miFileSeparator,
                                                                                       this.miExit} );
            this.miFile.Text = "&Файл";
            // 
            // miOpen
            // 
            this.miOpen.Index = 0;
            this.miOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.miOpen.Text = "&Открыть";
            this.miOpen.Click += new System.EventHandler( this.miOpen_Click );
            // 
            // miFileSeparator
            // 
            this.miFileSeparator.Index = 1;
            this.miFileSeparator.Text = "-";
            // 
            // miExit
            // 
            this.miExit.Index = 2;
            this.miExit.Text = "В&ыход";
            this.miExit.Click += new System.EventHandler( this.miExit_Click );
            // 
            // miDebug
            // 
            this.miDebug.Index = 1;
            this.miDebug.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] {
                                                                                       this.miRun,
                                                                                       this.miDebugSeparator,
                                                                                       this.miStep} );
            this.miDebug.Text = "О&тладка";
            // 
            // miRun
            // 
            this.miRun.Index = 0;
            this.miRun.Shortcut = System.Windows.Forms.Shortcut.F5;
            this.miRun.Text = "&Запустить";
            this.miRun.Click += new System.EventHandler( this.miRun_Click );
            // 
            // miDebugSeparator
            // 
            this.miDebugSeparator.Index = 1;
            this.miDebugSeparator.Text = "-";
            // 
            // miStep
            // 
            this.miStep.Index = 2;
            this.miStep.Shortcut = System.Windows.Forms.Shortcut.F10;
            this.miStep.Text = "&Выполнить шаг";
            this.miStep.Click += new System.EventHandler( this.miStep_Click );
            // 
            // ofd
            // 
            this.ofd.DefaultExt = "cod";
            this.ofd.Filter = "Файлы с кодом|*.cod";
            // 
            // fmMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
            this.ClientSize = new System.Drawing.Size( 878, 590 );
            this.Controls.Add( this.label6 );
            this.Controls.Add( this.tbAccumulator );
            this.Controls.Add( this.label5 );
            this.Controls.Add( this.lbStack );
            this.Controls.Add( this.label3 );
            this.Controls.Add( this.tbRegOfCommand );
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.label1 );
            this.Controls.Add( this.lbData );
            this.Controls.Add( this.lbCommand );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.Name = "fmMain";
            this.Text = "Виртуальная машина";
            this.Load += new System.EventHandler( this.fmMain_Load );
            this.Paint += new System.Windows.Forms.PaintEventHandler( this.fmMain_Paint );
            this.ResumeLayout( false );

        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() {
            Application.Run(new fmMain());
        }

        /// <summary>
        /// Each tooltip gets its own ToolTip instance, one per list box.
        /// </summary>
        private void fmMain_Load( object sender, EventArgs e ) {
            // показ всплывающих подсказок для некоторых областей
            // память команд
            ToolTip t = new ToolTip();
            t.Active = true;
            t.SetToolTip(this.lbCommand, "Содержит команды из загруженной программы");
            // память данных (пользователя)
            t = new ToolTip();
            t.Active = true;
            t.SetToolTip(this.lbData, "Память виртуальной машины");
            // стек
            t = new ToolTip();
            t.Active = true;
            t.SetToolTip(this.lbStack, "Промежуточная память процессора");
        }

        private void fmMain_Paint( object sender, PaintEventArgs e ) {

            #region Рисунок архитектуры используемого процессора

            // The diagram's numbers are tied to control positions set in InitializeComponent, so
            // moving a control means moving these lines too; x0 and y0 anchor the ALU shape.
            int x0 = 675;
            int y0 = 200;
            Pen pn = new Pen(Color.Black, 2);
            // Trapezoid outline of the ALU with a notch in its top edge.
            e.Graphics.DrawLine(pn, x0, y0, x0 + 30, y0);
            e.Graphics.DrawLine(pn, x0 + 30, y0, x0 + 50, y0 + 20);
            e.Graphics.DrawLine(pn, x0 + 50, y0 + 20, x0 + 70, y0);
            e.Graphics.DrawLine(pn, x0 + 70, y0, x0 + 100, y0);
            e.Graphics.DrawLine(pn, x0 + 100, y0, x0 + 80, y0 + 100);
            e.Graphics.DrawLine(pn, x0 + 80, y0 + 100, x0 + 20, y0 + 100);
            e.Graphics.DrawLine(pn, x0 + 20, y0 + 100, x0, y0);
            e.Graphics.DrawString("АЛУ", new Font(FontFamily.GenericSansSerif, 20), new SolidBrush(Color.Black), x0 + 20, y0 + 35);
            // Two arrows enter the ALU from above: the left one from the horizontal line at y 82,
            // the right one from y 92, the bottom of tbAccumulator (72 + 20).
            e.Graphics.DrawLine(pn, x0 + 15, 82, x0 + 15, y0 - 1);
            e.Graphics.DrawLine(pn, x0 + 15, y0 - 1, x0 + 17, y0 - 10);
            e.Graphics.DrawLine(pn, x0 + 15, y0 - 1, x0 + 12, y0 - 10);
            e.Graphics.DrawLine(pn, 650, 82, 727, 82);
            e.Graphics.DrawLine(pn, 717, 79, 727, 82);
            e.Graphics.DrawLine(pn, 717, 84, 727, 82);
            e.Graphics.DrawLine(pn, x0 + 85, 92, x0 + 85, y0 - 1);
            e.Graphics.DrawLine(pn, x0 + 85, y0 - 1, x0 + 87, y0 - 10);
            e.Graphics.DrawLine(pn, x0 + 85, y0 - 1, x0 + 82, y0 - 10);
            // ALU output runs right, up to y 20, left to x 570 and down into the top of lbStack at
            // y 56.
            e.Graphics.DrawLine(pn, x0 + 70, y0 + 100, x0 + 70, y0 + 120);
            e.Graphics.DrawLine(pn, x0 + 70, y0 + 120, 870, y0 + 120);
            e.Graphics.DrawLine(pn, 870, y0 + 120, 870, 20);
            e.Graphics.DrawLine(pn, 870, 20, 570, 20);
            e.Graphics.DrawLine(pn, 570, 20, 570, 56);
            e.Graphics.DrawLine(pn, 572, 46, 570, 56);
            e.Graphics.DrawLine(pn, 567, 46, 570, 56);
            // Arrow from the top of lbData (y 136) across to lbStack at x 496.
            e.Graphics.DrawLine(pn, 450, 136, 450, 100);
            e.Graphics.DrawLine(pn, 496, 100, 450, 100);
            e.Graphics.DrawLine(pn, 496, 100, 486, 97);
            e.Graphics.DrawLine(pn, 496, 100, 485, 102);
            // Starts at the bottom centre of lbCommand: x 16 + 160 / 2 = 96, y 136 + 407 = 543,
            // and ends in an arrow at the ALU's bottom edge.
            e.Graphics.DrawLine(pn, 96, 543, 96, 560);
            e.Graphics.DrawLine(pn, 96, 560, x0 + 30, 560);
            e.Graphics.DrawLine(pn, x0 + 30, 560, x0 + 30, y0 + 100);
            e.Graphics.DrawLine(pn, x0 + 30, y0 + 100, x0 + 32, y0 + 110);
            e.Graphics.DrawLine(pn, x0 + 30, y0 + 100, x0 + 27, y0 + 110);

            #endregion

        }

        /// <summary>
        /// Resets the machine, then steps until NumCommand is 0 after a step. DoCommand sets it to
        /// 0 after the last command, and a taken jump to command 0 also leaves it at 0, so that
        /// ends the loop too.
        /// </summary>
        private void miRun_Click( object sender, EventArgs e ) {
            if ( lbCommand.Items.Count > 0 ) { // команды не пусты
                // инициализация переменной vm
                vm.ResetMachine();
                // выполнение всех команд
                do {
                    // ShowVMStat runs after every command, so message boxes raised by DoCommand
                    // appear with the state as of the previous step.
                    vm.DoCommand();
                    // визуализация состояния виртуальной машины
                    ShowVMStat();
                }
                while ( vm.NumCommand != 0 );
            }
        }

        private void miExit_Click( object sender, EventArgs e ) {
            // выход из приложения
            this.Close();
        }

        private void miOpen_Click( object sender, EventArgs e ) {
            if ( ofd.ShowDialog() == DialogResult.OK ) {
                // если файл существует
                if ( (new FileInfo(ofd.FileName)).Exists ) {
                    // чтение файла и извлечение набора команд
                    StreamReader sr = new StreamReader(ofd.FileName);
                    // Cleared first so list indices match command numbers, which ShowVMStat uses
                    // as SelectedIndex.
                    lbCommand.Items.Clear();
                    string com;
                    Queue q = new Queue();
                    // Every line, blank ones included, goes both to the list and to the queue; a
                    // blank line becomes an unknown command when executed.
                    while ( (com = sr.ReadLine()) != null ) {
                        lbCommand.Items.Add(com);
                        q.Enqueue(com);
                    }
                    // The reader is closed before the queue is handed to the new machine; the
                    // constructor empties the queue.
                    sr.Close();

                    // создание объекта класса VirtualMachine
                    vm = new VirtualMachine(q);

                    // визуализация содержимого регистра команд
                    tbRegOfCommand.Text = vm.NumCommand.ToString();

                    // визуализация содержимого памяти данных
                    lbData.Items.Clear();
                    // Fills exactly VolumeOfMemory zeros to match ResetMachine; ShowVMStat indexes
                    // these items from 0 to 127, so the count must match.
                    for ( int i = 0; i < VirtualMachine.VolumeOfMemory; i++ ) {
                        lbData.Items.Add("0");
                    }
                }
                else {
                    MessageBox.Show(this, "Файл не найден!");
                }
            }
        }

        /// <summary>
        /// визуализация состояния виртуальной машины
        /// </summary>
        private void ShowVMStat() {
            // визуализация содержимого регистра команд
            tbRegOfCommand.Text = vm.NumCommand.ToString();
            // визуализация содержимого памяти команд
            lbCommand.SelectedIndex = vm.NumCommand;
            // визуализация содержимого памяти данных
            for ( int i = 0; i < VirtualMachine.VolumeOfMemory; i++ ) {
                // Compares as strings and writes only cells whose value changed, e.g. after STO 5
                // only item 5 is replaced.
                if ( (string)lbData.Items[i] != vm[i].ToString() )
                    lbData.Items[i] = vm[i].ToString();
            }
            // визуализация содержимого стека
            lbStack.Items.Clear();
            // vm.Stack returns a clone, so popping here leaves the machine's stack intact; items
            // are listed top of stack first.
            Stack s = vm.Stack;
            while ( s.Count > 0 ) {
                lbStack.Items.Add(s.Pop().ToString());
            }
            // визуализация содержимого аккумулятора
            tbAccumulator.Text = vm.Accumulator.ToString();
        }

        /// <summary>
        /// Continues from the current NumCommand without a reset; after the last command DoCommand
        /// wraps it to 0, so the next step starts the program over without clearing memory or
        /// stack.
        /// </summary>
        private void miStep_Click( object sender, EventArgs e ) {
            if ( lbCommand.Items.Count > 0 ) { // команды не пусты
                vm.DoCommand();
                ShowVMStat();
            }
        }
    }
}
