/*
 * Evaluates an infix expression string against an ExpressionContext, using an operand stack and an
 * operation stack in the manner of the shunting-yard algorithm. Calculate asks getToken for one
 * token at a time. getToken sends special characters to readOperation and everything else to
 * readWord, which yields numbers, strings, booleans, variables or the word operator "in". Pending
 * operations wait on the stack until canPop, ranking them with getPriority, or a closing
 * parenthesis hands them to popFunction, which applies each to the operands. The only shared state
 * is the static set of special characters; each call keeps its own stacks and cursor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace lanvaria.Objects
{

    /// <summary>
    /// Вычислить значение выражения
    /// </summary>
    public class Eval
    {
        //Таблица поиска для распознавания специальных символов
        private static char[] operSpecSymbols;
        /// <summary>
        /// Used as a set of boxed chars: only Contains is queried, and the stored true is never
        /// read.
        /// </summary>
        private static Hashtable operSpecSymbolHash;

        /// <summary>
        /// Runs once before first use, so every tokenizing method can classify characters through
        /// the lookup.
        /// </summary>
        static Eval()
        {
            //Строка со специальными символами
            operSpecSymbols = new char[] { '(', ')', ',', '<', '>', '=', '!', '+', '-', '*', '/', '%', '|', '&' };
            operSpecSymbolHash = new Hashtable();
            for (int i = 0; i < operSpecSymbols.Length; i++)
                operSpecSymbolHash[operSpecSymbols[i]] = true;
        }

        public static Object Calculate(string s, ExpressionContext context)
        {
            // The outer parentheses make the final ')' flush every pending operation, leaving the
            // result on the operand stack; "1+2" becomes "(1+2)" and at ')' the '+' is applied,
            // leaving 3.
            s = '(' + s + ')';

            Stack<Expression.Operand> Operands = new Stack<Expression.Operand>();
            // Стек для хранения функций
            Stack<Expression.Operation> Functions = new Stack<Expression.Operation>();

            // Курсор строки
            int StringPos = 0;

            // Текущее выражение
            Expression CurrentExpression;
            // The previous token, used to recognise unary '+'/'-' and to reject two operands in a
            // row.
            Expression LastExpression = null;

            // getToken returns null at the end of the string, and also when readWord collects an
            // empty word; either ends the loop.
            while ((CurrentExpression = getToken(s, ref StringPos)) != null)
            {
                if (CurrentExpression.IsOperation)
                {
                    Expression.Operation CurrentOper = CurrentExpression as Expression.Operation;

                    // Если текущая лексема - закрывающая скобка,
                    // то выталкиваем из стека все операции до первой открывающей
                    if (CurrentOper.Key.Equals(")"))
                    {
                        // Applies operations until the matching '(' and then discards that '('. If
                        // there are more ')' than '(', the stack empties and the Pop below throws
                        // InvalidOperationException.
                        while (Functions.Count > 0)
                        {
                            // Извлекаем из стека очередную функцию
                            Expression.Operation Function = Functions.Peek();
                            // '(' is only removed here; canPop never pops it because its priority
                            // is -1.
                            if (Function.Key.Equals("("))
                                break;

                            popFunction(Operands, Functions, context);
                        }
                        Functions.Pop();
                    }
                    else
                    {
                        bool IsUnary = false;
                        if (CurrentOper.Key.Equals("!"))
                        {
                            // A false operand is pushed ahead of '!', so the operand stack holds a
                            // value in front of it just as it would for a binary operator.
                            Operands.Push(new Expression.Operand.Bool(false));

                        }
                        else
                            // try is op -   -3
                            if (((CurrentOper.Key.Equals("+") || CurrentOper.Key.Equals("-"))) && (LastExpression == null || (LastExpression.IsOperation && !((Expression.Operation)LastExpression).Key.Equals(")"))))
                            {
                                // A '+' or '-' after any operation except ')' is unary and gets a
                                // 0 in front. For "2*-3", 0 is pushed and '-' goes on top of '*'
                                // without popping it. At ')' the '-' gives 0-3=-3 and the '*'
                                // gives 2*-3=-6.
                                Operands.Push(new Expression.Operand.Num(0));
                                IsUnary = true;

                            }// else - is operation

                        // Earlier operations whose priority number is equal or smaller are applied
                        // first, which gives left associativity: in "8-3-2" the first '-' is
                        // applied before the second is pushed, so the result is 3.
                        while (!IsUnary && canPop(CurrentOper, Functions))
                            popFunction(Operands, Functions, context);

                        Functions.Push(CurrentOper);
                    }
                }
                else
                {
                    // Если два операнда подряд - ошибка
                    if (LastExpression != null && !LastExpression.IsOperation)
                        throw new Exception("Invalid expression. Two operands togather");
                    // Operations are never pushed here; an operand following another operand was
                    // rejected above.
                    Operands.Push(CurrentExpression as Expression.Operand);
                }
                LastExpression = CurrentExpression;
            }
            // After the wrapping ')' the stack should hold one operand, which is executed against
            // the context. For empty input "()" the stack is empty and Pop throws.
            return Operands.Pop().Execute(context);
        }


        /// <summary>
        /// Takes the top operation, which must be Binary, and replaces its operands on the stack
        /// with its result, using one or two operands according to OperandCount.
        /// </summary>
        private static void popFunction(Stack<Expression.Operand> Operands, Stack<Expression.Operation> Functions, ExpressionContext context)
        {
            Expression.Operation Function = Functions.Pop();
            Expression.Operation.Binary BinaryOperation = Function as Expression.Operation.Binary;
            if (BinaryOperation == null)
                throw new Exception(String.Format("Unknown operation: '{0}'", Function.Key));
            switch (BinaryOperation.OperandCount)
            {
                case 1:
                    {
                        Expression.Operand Op1 = Operands.Pop();
                        object tmp = BinaryOperation.Execute(Op1, context);
                        Expression.Operand Result = tmp as Expression.Operand;
                        Operands.Push(Result);
                    }


                    break;

                case 2:
                    {
                        // The right operand was pushed last, so it is popped first; swapping these
                        // would turn "5-2" into 2-5.
                        Expression.Operand Op2 = Operands.Pop();
                        Expression.Operand Op1 = Operands.Pop();
                        object tmp = BinaryOperation.Execute(Op1, Op2, context);

                        Expression.Operand Result = tmp as Expression.Operand;
                        Operands.Push(Result);
                    }


                    break;
                // Any other count drops the operation and leaves the operands untouched.
                default:
                    return;
            }
        }


        /// <summary>
        /// Returns true when the stack top binds at least as tightly as the incoming operation,
        /// meaning the top's number is not greater. An empty stack gives false.
        /// </summary>
        private static bool canPop(Expression.Operation op1, Stack<Expression.Operation> Functions)
        {
            if (Functions.Count == 0)
                return false;


            int Priority1 = getPriority(op1);
            int Priority2 = getPriority(Functions.Peek());

            // A '(' on either side gives -1, so an opening parenthesis is never popped here.
            if (Priority1 < 0 || Priority2 < 0)
                return false;

            return !(Priority1 < Priority2);
        }

        /// <summary>
        /// Приоритет операции
        /// (чем меньше, тем выше)
        /// </summary>
        private static int getPriority(Expression.Operation op)
        {
            // For "1+2*3", the '*' (10) arrives over '+' (20); 10 is less than 20, so '+' stays on
            // the stack and 2*3 is done first, giving 7. "in" binds tightest and ',' loosest.
            switch (op.Key)
            {
                case "(":
                    return -1;
                case "in":
                    return 5;
                case "*":
                case "/":
                case "%":
                    return 10;
                case "+":
                case "-":
                    return 20;
                case "!":
                    return 30;
                case "<":
                case ">":
                case "<=":
                case ">=":
                case "!=":
                case "==":
                    return 40;
                case "&&":
                    return 50;
                case "||":
                    return 60;
                case ",":
                    return 990;

            }

            // Keys not listed, such as a lone '=' or '&' returned by readOperation, end evaluation
            // here.
            throw new Exception("Недопустимая операция");
        }


        /// <summary>
        /// Извлечь очередную любую лексему либо null при исчерпании строки
        /// </summary>
        /// <param name="s"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        private static Expression getToken(string s, ref int pos)
        {
            // пропустить пробелы
            readWhiteSpace(s, ref pos);


            // The cursor only moves forward, so reaching the length means every token has been
            // read.
            if (pos == s.Length) // конец строки
                return null;
            char c = s[pos];

            // если специальный символ
            if (operSpecSymbolHash.Contains(c))
            {
                // Any special character starts an operator, including '(' and ')'.
                return readOperation(s, ref pos);
            }
            else
                return readWord(s, ref pos);
        }

        private static Expression readOperation(string s, ref int pos)
        {	// Идем до конца строки
            StringBuilder sb = new StringBuilder();

            // Special characters are joined until they form a finished operator, so '<=' is one
            // token; '<', '>', '!' and '=' alone wait, and a non-special character, or a special
            // one that cannot extend the token, ends the token as read, as with '<' in '<5'.
            while (pos < s.Length)
            {
                char c = s[pos];
                // Это специальный символ?
                if (operSpecSymbolHash.Contains(c))
                {
                    // A different special character other than '=' ends the pending token, so "<("
                    // yields '<'; a repeated character continues it, as in "&&" and "||".
                    if (sb.Length > 0 && c != '=' && c != sb[sb.Length - 1])
                        return new Expression.Operation.Binary(null, null, sb.ToString());
                    // Добавляем посимвольно в строку
                    sb.Append(c);
                    pos++;
                }
                else  // Иначе добавляем найденную функцию
                    return new Expression.Operation.Binary(null, null, sb.ToString());

                // Если строка уже является функцией и следующий символ
                // не превращает ее в другую функцию, то добавляем
                string value = sb.ToString();
                // This is checked after every character, so '+' or '(' returns at once, while '<'
                // and '!' wait to see whether '=' follows.
                if (CheckOperationFinish(value))
                    return new Expression.Operation.Binary(null, null, value);
            }

            // Reached when the string ends mid-operator.
            throw new Exception("Unknown operation: " + sb.ToString());
        }

        /// <summary>
        /// True once the token cannot grow further. '&lt;', '&gt;' and '!' may still take '=', and
        /// unlisted strings such as "&amp;" return false so reading goes on. In "|&amp;" the
        /// '&amp;' differs, so readOperation returns "|", which getPriority then rejects.
        /// </summary>
        private static bool CheckOperationFinish(String operation)
        {
            switch (operation)
            {
                case "+":
                case "-":
                case "*":
                case "/":
                case "%":
                    return true;
                case "||":
                case "&&":
                    return true;
                case "<":
                case ">":
                    return false;
                case "<=":
                case ">=":
                case "==":
                case "!=":
                    return true;
                case "!":
                    return false;
                case "(":
                case ")":
                    return true;
                case ",":
                    return true;
                default:
                    return false;
            }
        }


        /// <summary>
        /// "in" is the only word recognised as an operation; any other word returns null and
        /// readWord treats it as an operand.
        /// </summary>
        private static Expression.Operation GetFunctionFromWord(string value)
        {
            switch (value)
            {
                case "in":
                    return new Expression.Operation.Binary(value);

            }
            return null;
        }

        /// <summary>
        /// Reads a word up to whitespace or a special character outside quotes and brackets. Double
        /// and single quotes toggle only outside the other kind and outside brackets. Bracket depth
        /// changes only outside quotes. A backslash escapes the next character.
        /// </summary>
        private static Expression readWord(string s, ref int pos)
        {   // Начали читать идентификатор или константу
            bool QuotasOpen1 = false;
            bool QuotasOpen2 = false;
            int BracketsDepth = 0;
            bool escape = false;
            bool wordEnd = false;

            StringBuilder sb = new StringBuilder();

            int PosCount = 0;
            while (pos < s.Length)
            {
                // The cursor moves past c here; a delimiter that ends the word is stepped back
                // over below so getToken reads it again.
                char c = s[pos++];

                // Known escapes and special characters are taken literally, so "\(" stays in the
                // word. Any other character falls through with the backslash dropped, so "\q"
                // gives "q".
                if (escape)
                {
                    escape = false;
                    bool handled = true;
                    switch (c)
                    {
                        case '\\':
                        case '"':
                        case '\'':
                        case '[':
                        case ']':
                            sb.Append(c);
                            PosCount++;
                            break;
                        case 'n':
                            sb.Append('\n');
                            PosCount++;
                            break;
                        case 'r':
                            sb.Append('\r');
                            PosCount++;
                            break;
                        case 't':
                            sb.Append('\t');
                            PosCount++;
                            break;
                        default:
                            {
                                if (operSpecSymbolHash.Contains(c))
                                {
                                    sb.Append(c);
                                    PosCount++;
                                    break;
                                }
                                handled = false;
                                break;
                            }

                    }
                    if (handled)
                        continue;
                }

                switch (c)
                {
                    case '"':
                        // A '"' inside single quotes or brackets is kept as text without toggling.
                        if (!QuotasOpen2 && BracketsDepth == 0)
                            QuotasOpen1 = !QuotasOpen1;
                        sb.Append(c);
                        PosCount++;
                        break;
                    case '\'':
                        if (!QuotasOpen1 && BracketsDepth == 0)
                            QuotasOpen2 = !QuotasOpen2;
                        sb.Append(c);
                        PosCount++;
                        break;
                    case '\\':
                        escape = true;
                        break;
                    case '[':
                        if (!QuotasOpen1 && !QuotasOpen2)
                            BracketsDepth++;
                        sb.Append(c);
                        PosCount++;
                        break;
                    case ']':
                        if (!QuotasOpen1 && !QuotasOpen2)
                            BracketsDepth--;
                        sb.Append(c);
                        PosCount++;
                        break;
                    default:
                        // Inside quotes or brackets, whitespace and special characters belong to
                        // the word, so "'a b'" is one token.
                        if (QuotasOpen1 || QuotasOpen2 || BracketsDepth > 0)
                        {
                            sb.Append(c);
                            PosCount++;
                            continue;
                        }

                        if (char.IsWhiteSpace(c) || operSpecSymbolHash.Contains(c))
                        {
                            // The delimiter is left unread so it becomes the next token.
                            pos--;
                            wordEnd = true;
                            break;
                        }

                        sb.Append(c);
                        PosCount++;
                        break;
                }
                if (wordEnd)
                    break;
            }
            String value = sb.ToString();

            // An empty word, as with a backslash at the very end, yields null, which stops
            // tokenizing in Calculate.
            if (value.Length == 0)  // if array empty
                return null;


            Expression.Operation func = GetFunctionFromWord(value);
            if (func != null)
                return func;

            // Это число?
            int iValue = 0;
            // Signs cannot reach here because '+' and '-' end the word, so only digit runs that
            // fit an int parse: "12" gives Num(12), while "99999999999" falls through to become a
            // variable.
            if (int.TryParse(value, out iValue))
                return new Expression.Operand.Num(iValue);

            // Это строка?
            if (value.Length >= 2)
            {
                // The first and last characters are stripped when each is a quote of either kind,
                // so "'ab'" gives Str("ab").
                if (value[0] == '"' || value[0] == '\'')
                    if (value[value.Length - 1] == '"' || value[value.Length - 1] == '\'')
                        return new Expression.Operand.Str(value.Substring(1, value.Length - 2));
                // A bracketed name such as "[my var]" gives Var("my var"), which lets names
                // contain spaces and special characters.
                if (value[0] == '[' && value[value.Length - 1] == ']')
                    return new Expression.Operand.Var(value.Substring(1, value.Length - 2));
            }

            // если идентификатор то True of False
            String strVal = value.ToLower();
            if ("true".Equals(strVal))
                return new Expression.Operand.Bool(true);

            if ("false".Equals(strVal))
                return new Expression.Operand.Bool(false);

            // "null" becomes a string operand whose value is null.
            if ("null".Equals(strVal))
                return new Expression.Operand.Str(null);

            // Any other word is taken as a variable name.
            return new Expression.Operand.Var(value);
        }

        /// <summary>
        /// Called by getToken before each token, so whitespace between tokens is dropped;
        /// whitespace inside quotes or brackets is handled by readWord and kept.
        /// </summary>
        private static void readWhiteSpace(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
                pos++;
        }
    }



    /// <summary>
    /// Calculate does not read values itself; it passes the context to each operand and operation
    /// Execute call, and this abstract lookup by key is what subclasses supply.
    /// </summary>
    public abstract class ExpressionContext
    {
        public abstract object Get(string key);
    }
}
