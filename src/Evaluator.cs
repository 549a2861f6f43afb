using Microsoft.CSharp;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;

namespace FormulaEvaluator
{
    public class Evaluator
    {
        // A formula may hold numbers, bracketed variable names, arithmetic operators, parentheses and whitespace
        private static readonly Regex ArithmeticFormulaPattern = new Regex(
            @"^(?:\s|\[[^\]]+\]|\d+(?:\.\d+)?(?:[eE][+-]?\d+)?|\.\d+(?:[eE][+-]?\d+)?|[-+*/%()])*$",
            RegexOptions.CultureInvariant);

        // Constructor
        public Evaluator() { }

        // Method to evaluate formula using variables from a Dictionary<string, double>
        public T EvaluateFormulaFromDictionary<T>(string inputFormula, Dictionary<string, double> variables)
        {
            try
            {
                // Only numbers, bracketed names, operators, parentheses and whitespace reach the
                // generated source. A null formula is rejected here.
                if (inputFormula == null || !ArithmeticFormulaPattern.IsMatch(inputFormula))
                {
                    throw new ArgumentException("Formula contains unsupported characters.", "inputFormula");
                }

                // Parse the input formula and replace variables with dictionary references
                string parsedFormula = parseFormula(inputFormula);

                // Generate the C# code to evaluate the formula
                string dynamicCode = GenerateDynamicCode(parsedFormula, variables, typeof(T).Name);

                // Create the dynamic code and compile it at runtime
                CSharpCodeProvider provider = new CSharpCodeProvider();
                CompilerParameters parameters = new CompilerParameters
                {
                    GenerateExecutable = false,
                    GenerateInMemory = true
                };
                parameters.ReferencedAssemblies.Add("System.dll");

                CompilerResults results = provider.CompileAssemblyFromSource(parameters, dynamicCode);
                provider.Dispose();
                if (results.Errors.HasErrors)
                {
                    foreach (CompilerError error in results.Errors)
                    {
                        Console.WriteLine(string.Format("Error: {0} at line {1}", error.ErrorText, error.Line));
                    }
                    throw new ArgumentException("Formula does not compile.", "inputFormula");
                }

                // Get the FormulaExecutor class
                Type formulaExecutorType = results.CompiledAssembly.GetType("DynamicFormula.FormulaExecutor");
                // Execute is an instance method, so an object is created before it is invoked.
                MethodInfo executeMethod = formulaExecutorType.GetMethod("Execute");
                object instance = Activator.CreateInstance(formulaExecutorType);

                // Invoke the Execute method and return the result as T
                return (T)Convert.ChangeType(executeMethod.Invoke(instance, null), typeof(T));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error evaluating formula: " + ex.Message);
                // This also covers a bracketed name with no entry in variables, which fails at run
                // time with a missing-key exception. The caller gets the exception, not a value.
                throw;
            }
        }

        // Method to generate dynamic C# code to evaluate a formula using the dictionary
        private string GenerateDynamicCode(string formula, Dictionary<string, double> variables, string returnType)
        {
            string variableDeclarations = "Dictionary<string, double> d = new Dictionary<string, double>();";  // Declare dictionary inside Execute
            foreach (var variable in variables)
            {
                // Keys are escaped the same way as the names in parseFormula, so a name containing
                // a quote or backslash produces the same string literal in both places and the
                // lookup matches.
                string escapedKey = variable.Key.Replace("\\", "\\\\").Replace("\"", "\\\"");
                // The value is emitted as its exact bits, so NaN, infinities and all 17 digits come
                // through; InvariantCulture keeps the sign of the bits a plain '-'.
                variableDeclarations += string.Format(CultureInfo.InvariantCulture, "{0}d.Add(\"{1}\",BitConverter.Int64BitsToDouble({2}));", Environment.NewLine, escapedKey, BitConverter.DoubleToInt64Bits(variable.Value));
            }

            // Whole-number literals are cast to the return type, so 1/2 divides as a Double and
            // not as an int; string literals (the dictionary keys) are left as they are.
            formula = Regex.Replace(formula, @"""(?:\\.|[^""\\])*""|[\d.]+(?:[eE][+-]?\d+)?",
                match => Regex.IsMatch(match.Value, @"^\d+$") ? "(" + returnType + ")" + match.Value : match.Value);

            string code = @"
        using System;
        using System.Collections.Generic;

        namespace DynamicFormula
        {
            public class FormulaExecutor
            {
                public " + returnType + @" Execute()
                {
                    " + variableDeclarations + @"
                    return " + formula + @";
                }
            }
        }";
            return code;
        }

        // This method replaces variables in the formula with dictionary references
        public string parseFormula(string formula)
        {
            // Regex to match variables enclosed in square brackets, e.g., [variable]
            string regExPattern = @"\[([^\]]+)\]";
            return Regex.Replace(formula, regExPattern, match =>
            {
                // This escaping must stay identical to the one in GenerateDynamicCode, or a name
                // will not find its key.
                string escapedName = match.Groups[1].Value.Replace("\\", "\\\\").Replace("\"", "\\\"");
                // The generated local is named d, so this reference depends on that declaration
                // keeping the same name.
                return "d[\"" + escapedName + "\"]";
            });
        }
    }

    public sealed class FormulaGlobalDictionay
    {
        // Dictionary to hold global formula variables
        public Dictionary<string, double> d { get; set; } = new Dictionary<string, double>();

        // Constructor to initialize the dictionary from an existing one
        public FormulaGlobalDictionay(Dictionary<string, double> dict)
        {
            foreach (var entry in dict)
            {
                // A null dict throws here.
                d.Add(entry.Key, entry.Value);
            }
        }
    }
}
