/*
 * Reporters return a level, ordered Green lowest to Red highest, plus text, for a time span.
 */
using System;
using System.ComponentModel.Composition;

namespace HOMo.Actions
{
	[InheritedExport]
	interface IStatusReporter
	{
		enum Level
		{
			Green,
			Yellow,
			Red
		}

		struct Status
		{
			public Level level;
			public string text;
		}

		Status GetStatus(TimeSpan timeSpan);
	}
}
