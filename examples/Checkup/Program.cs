using Vitals.Core;

// A whole checkup of this PC, printed as the text report.
var result = Checkup.Run(new CheckupOptions());
Console.Write(TextReport.Render(result, verbose: args.Contains("--verbose")));
