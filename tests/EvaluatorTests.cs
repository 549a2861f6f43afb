using System;
using System.Collections.Generic;
using System.Globalization;
using Xunit;

namespace FormulaEvaluator.Tests
{
    public class EvaluatorTests
    {
        private readonly Evaluator evaluator = new Evaluator();

        // Job 1: a formula with variables is compiled and evaluated
        [Fact]
        public void EvaluatesFormulaFromDictionary()
        {
            var variables = new Dictionary<string, double> { { "a", 1.5 }, { "b", 2 } };
            Assert.Equal(4.0, evaluator.EvaluateFormulaFromDictionary<double>("[a]*[b]+1", variables));
            Assert.Equal(0.5, evaluator.EvaluateFormulaFromDictionary<double>("1/2", variables));
        }

        // Job 2: bracketed names become dictionary look-ups, escaped like the keys
        [Fact]
        public void ParsesNamesIntoLookups()
        {
            Assert.Equal("d[\"a\"]+d[\"b\"]", evaluator.parseFormula("[a]+[b]"));
            var variables = new Dictionary<string, double> { { "x\"y", 3 }, { "p\\q", 4 } };
            Assert.Equal(7.0, evaluator.EvaluateFormulaFromDictionary<double>("[x\"y]+[p\\q]", variables));
        }

        // Job 3: the global dictionary keeps its own copy
        [Fact]
        public void GlobalDictionaryKeepsCopy()
        {
            var variables = new Dictionary<string, double> { { "a", 1 } };
            var globals = new FormulaGlobalDictionay(variables);
            variables["a"] = 2;
            variables.Add("b", 3);
            Assert.Equal(new Dictionary<string, double> { { "a", 1 } }, globals.d);
        }

        // Unsupported characters, null, a missing name and source that does not compile throw
        [Theory]
        [InlineData("[a];1")]
        [InlineData("Math.Abs(1)")]
        [InlineData(null)]
        [InlineData("[missing]")]
        [InlineData("1+")]
        public void FailuresThrow(string formula)
        {
            var variables = new Dictionary<string, double> { { "a", 1 } };
            Assert.ThrowsAny<Exception>(() => evaluator.EvaluateFormulaFromDictionary<double>(formula, variables));
        }

        // Decimals are written with a dot whatever the current culture
        [Fact]
        public void DecimalsIgnoreCurrentCulture()
        {
            CultureInfo previous = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var variables = new Dictionary<string, double> { { "a", 1.5 } };
                Assert.Equal(3.0, evaluator.EvaluateFormulaFromDictionary<double>("[a]*2", variables));
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }
    }
}
