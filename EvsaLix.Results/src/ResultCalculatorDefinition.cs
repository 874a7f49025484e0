/*
 * Pairs a calculation type with its result definitions and stores both exactly as passed, with no
 * checks.
 */
using System;
using System.Collections.Generic;

namespace EvsaLix.Results
{
	public sealed class ResultCalculatorDefinition
	{
		public ResultCalculatorDefinition(Type calculationType, IReadOnlyList<ResultDefinition> results)
		{
			CalculationType = calculationType;
			Results = results;
		}

		public Type CalculationType { get; }

		public IReadOnlyList<ResultDefinition> Results { get; }
	}
}
