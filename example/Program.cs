/*
 * Reads the first argument as a formula and the rest as name=value pairs, wraps them in a
 * FormulaGlobalDictionay, and prints the parsed formula and its value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FormulaEvaluator;

namespace Example
{
    public class Program
    {
        // Reads a formula and name=value pairs, prints the parsed formula and its value
        public static void Main(string[] args)
        {
            Dictionary<string, double> variables = new Dictionary<string, double>();
            // Starts at 1 because args[0] is the formula.
            for (int i = 1; i < args.Length; i++)
            {
                // Splits at the first '=', so "x=2.5" gives name "x" and value 2.5; duplicate
                // names make Add throw.
                int split = args[i].IndexOf('=');
                variables.Add(args[i].Substring(0, split), double.Parse(args[i].Substring(split + 1), CultureInfo.InvariantCulture));
            }

            FormulaGlobalDictionay globals = new FormulaGlobalDictionay(variables);
            Evaluator evaluator = new Evaluator();
            Console.WriteLine(evaluator.parseFormula(args[0]));
            Console.WriteLine(evaluator.EvaluateFormulaFromDictionary<double>(args[0], globals.d));
        }
    }
}
