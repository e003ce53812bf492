using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.Text.RegularExpressions;
using System.Reflection;

namespace VirtualMachine {
    /// <summary>
    /// виртуальная машина
    /// </summary>
    public class VirtualMachine {
        // размер динамической памяти
        public const int VolumeOfMemory = 128;

        // команды
        private String[] fCommand;
        // динамическая память
        private int[] fData;
        // стек
        private Stack fStak;
        // аккумулятор
        private int fAccumulator;
        // номер текущей выполняемой команды
        private int fNumCommand;


        // свойства

        // динамическая память
        public int this[int index] {
            // Valid indices are 0 to VolumeOfMemory - 1 (0..127). Any other index throws
            // IndexOutOfRangeException.
            get { return fData[index]; }
        }
        // стек
        public Stack Stack {
            // Returns a copy so the caller can pop through it for display without emptying the
            // machine's own stack. The items are boxed ints, so a shallow copy is enough.
            get { return (Stack)fStak.Clone(); }
        }
        // аккумулятор
        public int Accumulator {
            get { return fAccumulator; }
        }
        // номер текущей выполняемой команды
        public int NumCommand {
            get { return fNumCommand; }
        }

        // конструктор
        public VirtualMachine(Queue Commands) {
            // The array is sized from Count before the loop. The loop then drains the caller's
            // queue, so the queue is empty afterwards. Each item becomes a command string through
            // ToString.
            fCommand = new String[Commands.Count]; // передаем набор команд
            int i = 0;
            while ( Commands.Count > 0 ) { // начинаем заносить команды в структуру Commands VM
                fCommand[i] = Commands.Dequeue().ToString();
                i++;
            }
            // Memory, stack, accumulator and command number get their initial values here, not in
            // field initialisers.
            ResetMachine(); // сброс состояния
        }

        // методы 
        /// <summary>
        /// метод сброса машинки (состояния)
        /// </summary>
        public void ResetMachine() {
            fData = new int[VolumeOfMemory];
            for ( int i = 0; i < VolumeOfMemory; i++ ) {
                fData[i] = 0; 
            }
            // A fresh stack each reset, so copies handed out earlier through Stack are not
            // affected.
            fStak = new Stack();
            fNumCommand = 0;
            fAccumulator = 0;
        }
        /// <summary>
        /// выполняет команду 
        /// </summary>
        public void DoCommand() {
            // Splits on single spaces only. "LIT  5" with two spaces gives an empty second word. A
            // leading space or an empty line gives an empty opcode, which falls to default.
            // Opcodes are case-sensitive, and words past the second are ignored.
            string[] words = Regex.Split(fCommand[fNumCommand], @" ");
            switch ( words[0] ) {
                case "LIT":
                case "LOAD":
                case "STO":
                case "JMP":
                case "JEQ":
                case "JLT":
                case "JLE":
                case "JGT":
                case "JGE":
                case "JNE":
                    {
                        try {
                            // Dispatch is by name. Each opcode must have a public method of
                            // exactly that name, so renaming a method breaks its command. This
                            // catch also receives exceptions raised inside the called method, such
                            // as LOAD/STO with an index outside 0..127 or STO on an empty stack.
                            // All of them are reported as a parameter problem.
                            MethodInfo M = typeof(VirtualMachine).GetMethod(words[0]);
                            M.Invoke(this, new object[] { int.Parse(words[1]) });
                        }
                        catch {
                            MessageBox.Show(String.Format
                                ("Отсутствует или неправильный параметр в строке {0} у команды {1}",
                                NumCommand, words[0]));
                        }
                    }
                    break; // конец case для команд с параметрами                                 
                case "ADD":
                case "MUL":
                case "SUB":
                case "DIV":
                case "AND":
                case "OR":
                case "XOR":
                case "NOT":
                case "NOL":
                case "NOP":
                    {
                        // No try here. An exception from these methods goes on to the caller of
                        // DoCommand.
                        MethodInfo M = typeof(VirtualMachine).GetMethod(words[0]);
                        M.Invoke(this, null);
                    }
                    break; // конец case для команд без параметров
                default: // в случае если команда не входит в список
                    {
                        MessageBox.Show("Неизвестная команда: " + words[0]);
                    }
                    break;
            }

            // The counter advances after every command, including one that only showed a message,
            // so a failed command is passed over. Jumps store target - 1 so that this increment
            // lands on the target.
            fNumCommand++;  // переходит к следующей команде
            // Running past the last command wraps to 0. The form's run loop uses NumCommand == 0
            // to stop.
            if ( fNumCommand >= fCommand.GetLength(0) ) {
                MessageBox.Show("Выполнение программы завершено");
                fNumCommand = 0; // обнуление, чтобы начать сначала
            }
        }
        /// <summary>
        /// загружает число Param в стек
        /// </summary>
        public void LIT( int Param ) {
            // Pushed as a boxed int. Every pop in this class casts back with (int).
            fStak.Push(Param); // загружает в стак параметр
        }
        /// <summary>
        /// заружает значение ячейки памяти с номером Param в стек
        /// </summary>
        public void LOAD( int Param ) {
            // Param must be 0..127, or the array access throws.
            fStak.Push(fData[Param]); // загружает значение по параметру
        }
        /// <summary>
        /// заносит значение из стека в ячейку памяти с номером Param
        /// </summary>
        public void STO( int Param ) {
            // Pop on an empty stack throws InvalidOperationException. That exception is caught in
            // DoCommand.
            fData[Param] = (int)fStak.Pop(); // загружает в память по параметру со стака
        }
        /// <summary>
        /// перейти на команду с номером Param
        /// </summary>
        public void JMP( int Param ) {
            // Valid targets are 0..count-1. Example: JMP 4 stores 3, and DoCommand's increment
            // makes it 4. JMP 0 stores -1, which becomes 0.
            if ( Param >= 0 && Param < fCommand.GetLength(0) ) {
                fNumCommand = Param - 1; // переходит к происходящему
            } // ели параметр > 0 и длинна введённых команд, то.... - 1 переходит
            else {
                MessageBox.Show(String.Format
                    ("Номер команды на которую необходимо перейти в строке {0} выходит за пределы программы!",
                    NumCommand));
            }
        }
        /// <summary>
        /// если аккумулятор=st(0), то перейти на команду с номером Param
        /// </summary>
        public void JEQ( int Param ) {
            // Needs two operands. The top goes to the accumulator and the one below is compared
            // with it. Both are consumed whether or not the jump is taken. With fewer than two,
            // nothing is popped.
            if ( fStak.Count > 1 ) {
                fAccumulator = (int)fStak.Pop();
                if ( (int)fStak.Pop() == fAccumulator ) {
                    // When the target is out of range, the operands are already gone and execution
                    // continues with the next command.
                    if ( Param >= 0 && Param < fCommand.GetLength(0) ) {
                        fNumCommand = Param - 1; // переходит к происходящему
                    } // ели параметр > 0 и длинна введённых команд, то.... - 1 переходит
                    else {
                        MessageBox.Show(String.Format
                            ("Номер команды на которую необходимо перейти в строке {0} выходит за пределы программы!",
                            NumCommand));
                    }
                }
            }
            else {
                MessageBox.Show(String.Format
                                ("Недостаточно операндов в стеке для выполнения команды в строке {0}!",
                                NumCommand));
            }
        }
        /// <summary>
        /// если аккумулятор <st(0), то перейти на команду с номером Param
        /// </summary>
        public void JLT( int Param ) {
            if ( fStak.Count > 1 ) {
                fAccumulator = (int)fStak.Pop();
                // Jumps when accumulator < st(0), written here as below > top. Example: LIT 3, LIT
                // 5, JLT n gives acc=5 and st(0)=3, so there is no jump.
                if ( (int)fStak.Pop() > fAccumulator ) {
                    if ( Param >= 0 && Param < fCommand.GetLength(0) ) {
                        fNumCommand = Param - 1; // переходит к происходящему
                    } // ели параметр > 0 и длинна введённых команд, то.... - 1 переходит
                    else {
                        MessageBox.Show(String.Format
                            ("Номер команды на которую необходимо перейти в строке {0} выходит за пределы программы!",
                            NumCommand));
                    }
                }
            }
            else {
                MessageBox.Show(String.Format
                                ("Недостаточно операндов в стеке для выполнения команды в строке {0}!",
                                NumCommand));
            }
        }
        /// <summary>
        /// если аккумулятор<=st(0), то перейти на команду с номером Param
        /// </summary>
        public void JLE( int Param ) {
            if ( fStak.Count > 1 ) {
                fAccumulator = (int)fStak.Pop();
                // Jumps when accumulator <= st(0), i.e. below >= top.
                if ( (int)fStak.Pop() >= fAccumulator ) {
                    if ( Param >= 0 && Param < fCommand.GetLength(0) ) {
                        fNumCommand = Param - 1; // переходит к происходящему
                    } // ели параметр > 0 и длинна введённых команд, то.... - 1 переходит
                    else {
                        MessageBox.Show(String.Format
                            ("Номер команды на которую необходимо перейти в строке {0} выходит за пределы программы!",
                            NumCommand));
                    }
                }
            }
            else {
                MessageBox.Show(String.Format
                                ("Недостаточно операндов в стеке для выполнения команды в строке {0}!",
                                NumCommand));
            }
        }
        /// <summary>
        /// если аккумулятор>st(0), то перейти на команду с номером Param
        /// </summary>
        public void JGT( int Param ) {
            if ( fStak.Count > 1 ) {
                fAccumulator = (int)fStak.Pop();
                // Jumps when accumulator > st(0), i.e. below < top.
                if ( (int)fStak.Pop() < fAccumulator ) {
                    if ( Param >= 0 && Param < fCommand.GetLength(0) ) {
                        fNumCommand = Param - 1; // переходит к происходящему
                    } // ели параметр > 0 и длинна введённых команд, то.... - 1 переходит
                    else {
                        MessageBox.Show(String.Format
                            ("Номер команды на которую необходимо перейти в строке {0} выходит за пределы программы!",
                            NumCommand));
                    }
                }
            }
            else {
                MessageBox.Show(String.Format
                                ("Недостаточно операндов в стеке для выполнения команды в строке {0}!",
                                NumCommand));
            }
        }
        /// <summary>
        /// если аккумулятор>=st(0), то перейти на команду с номером Param
        /// </summary>
        public void JGE( int Param ) {
            if ( fStak.Count > 1 ) {
                fAccumulator = (int)fStak.Pop();
                // Jumps when accumulator >= st(0), i.e. below <= top.
                if ( (int)fStak.Pop() <= fAccumulator ) {
                    if ( Param >= 0 && Param < fCommand.GetLength(0) ) {
                        fNumCommand = Param - 1; // переходит к происходящему
                    } // ели параметр > 0 и длинна введённых команд, то.... - 1 переходит
                    else {
                        MessageBox.Show(String.Format
                            ("Номер команды на которую необходимо перейти в строке {0} выходит за пределы программы!",
                            NumCommand));
                    }
                }
            }
            else {
                MessageBox.Show(String.Format
                                ("Недостаточно операндов в стеке для выполнения команды в строке {0}!",
                                NumCommand));
            }
        }
        /// <summary>
        /// если аккумулятор<>st(0), то перейти на команду с номером Param
        /// </summary>
        public void JNE( int Param ) {
            if ( fStak.Count > 1 ) {
                fAccumulator = (int)fStak.Pop();
                if ( (int)fStak.Pop() != fAccumulator ) {
                    if ( Param >= 0 && Param < fCommand.GetLength(0) ) {
                        fNumCommand = Param - 1; // переходит к происходящему
                    } // ели параметр > 0 и длинна введённых команд, то.... - 1 переходит
                    else {
                        MessageBox.Show(String.Format
                            ("Номер команды на которую необходимо перейти в строке {0} выходит за пределы программы!",
                            NumCommand));
                    }
                }
            }
            else {
                MessageBox.Show(String.Format
                                ("Недостаточно операндов в стеке для выполнения команды в строке {0}!",
                                NumCommand));
            }
        }
        /// <summary>
        /// загружает в стек st(0)+acc
        /// </summary>
        public void ADD() {
            // Binary operations take the top into the accumulator and push (below op top). The
            // accumulator keeps that top value afterwards.
            if ( fStak.Count > 1 ) {
                fAccumulator = (int)fStak.Pop();
                fStak.Push((int)fStak.Pop() + fAccumulator);
            }
            else {
                MessageBox.Show(String.Format
                                ("Недостаточно операндов в стеке для выполнения команды в строке {0}!",
                                NumCommand));
            }
        }
        /// <summary>
        /// загружает в стек st(0)*acc
        /// </summary>
        public void MUL() {
            if ( fStak.Count > 1 ) {
                fAccumulator = (int)fStak.Pop();
                fStak.Push((int)fStak.Pop() * fAccumulator);
            }
            else {
                MessageBox.Show(String.Format
                                ("Недостаточно операндов в стеке для выполнения команды в строке {0}!",
                                NumCommand));
            }
        }
        /// <summary>
        /// загружает в стек st(0)-acc
        /// </summary>
        public void SUB() {
            if ( fStak.Count > 1 ) {
                fAccumulator = (int)fStak.Pop();
                // Order matters: LIT 7, LIT 2, SUB pushes 7 - 2 = 5.
                fStak.Push((int)fStak.Pop() - fAccumulator);
            }
            else {
                MessageBox.Show(String.Format
                                ("Недостаточно операндов в стеке для выполнения команды в строке {0}!",
                                NumCommand));
            }
        }
        /// <summary>
        /// загружает в стек st(0)/acc
        /// </summary>
        public void DIV() {
            if ( fStak.Count > 1 ) {
                fAccumulator = (int)fStak.Pop();
                // The divisor is already popped. On zero the dividend stays on the stack and
                // nothing is pushed.
                if ( fAccumulator != 0 ) {
                    // Integer division truncates toward zero: 7/2 = 3, -7/2 = -3.
                    fStak.Push((int)fStak.Pop() / fAccumulator);
                }
                else {
                    MessageBox.Show(String.Format
                                    ("Деление на ноль в строке {0}!",
                                    NumCommand));
                }
            }
            else {
                MessageBox.Show(String.Format
                                ("Недостаточно операндов в стеке для выполнения команды в строке {0}!",
                                NumCommand));
            }
        }
        /// <summary>
        /// загружает в стек результат логической команды И для st(0) и acc
        /// </summary>
        public void AND() {
            if ( fStak.Count > 1 ) {
                fAccumulator = (int)fStak.Pop();
                // Logic values: > 0 is true, 0 and negatives are false. Results are always 1 or
                // -1.
                int res = -1;
                // Non-short-circuit & is needed so the second Pop always runs. With && a
                // non-positive accumulator would leave the lower operand on the stack.
                if ( fAccumulator > 0 & (int)fStak.Pop() > 0 ) {
                    res = 1;
                }
                fStak.Push(res);
            }
            else {
                MessageBox.Show(String.Format
                                ("Недостаточно операндов в стеке для выполнения команды в строке {0}!",
                                NumCommand));
            }
        }
        /// <summary>
        /// загружает в стек результат логической команды ИЛИ для st(0) и acc
        /// </summary>
        public void OR() {
            if ( fStak.Count > 1 ) {
                fAccumulator = (int)fStak.Pop();
                int res = -1;
                // | for the same reason as & in AND: both operands must be popped every time.
                if ( fAccumulator > 0 | (int)fStak.Pop() > 0 ) {
                    res = 1;
                }
                fStak.Push(res);
            }
            else {
                MessageBox.Show(String.Format
                                ("Недостаточно операндов в стеке для выполнения команды в строке {0}!",
                                NumCommand));
            }
        }
        /// <summary>
        /// загружает в стек результат логической команды eXcluzive OR для st(0) и acc
        /// </summary>
        public void XOR() {
            if ( fStak.Count > 1 ) {
                fAccumulator = (int)fStak.Pop();
                int res = (int)fStak.Pop();
                // 1 when exactly one operand is positive. Example: 3 and -2 give 1, and 3 and 4
                // give -1.
                if ( fAccumulator > 0 ^ res > 0 ) {
                    res = 1;
                }
                else {
                    res = -1;
                }
                fStak.Push(res);
            }
            else {
                MessageBox.Show(String.Format
                                ("Недостаточно операндов в стеке для выполнения команды в строке {0}!",
                                NumCommand));
            }
        }
        /// <summary>
        /// загружает в стек результат логической команды NOT для st(0)
        /// </summary>
        public void NOT() {
            // Needs only one operand.
            if ( fStak.Count > 0 ) {
                fAccumulator = (int)fStak.Pop();
                // Negation flips 1 to -1 and back, matching the logic results. 0 stays 0, which is
                // still false.
                fStak.Push(-fAccumulator);
            }
            else {
                MessageBox.Show(String.Format
                                ("Недостаточно операндов в стеке для выполнения команды в строке {0}!",
                                NumCommand));
            }
        }

        /// <summary>
        /// загружает в стек ноль
        /// </summary>
        public void NOL() {
            // Pushes a literal 0 without a parameter, so DoCommand treats it as a no-argument
            // command.
            fStak.Push(0);
        }

        /// <summary>
        /// Has no effect, but must stay public so name dispatch finds it.
        /// </summary>
        public void NOP() {
        }
    }
}
