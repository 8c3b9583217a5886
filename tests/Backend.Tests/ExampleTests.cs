/*
 * Runs the Example assembly's entry point against a StandIn database that has the AEOS sample
 * data, and checks the lines it prints. Console output goes to a StringWriter and is restored in
 * finally, so a throwing program still leaves Console.Out as it was.
 */
using System.Reflection;

namespace Backend.Tests;

public sealed class ExampleTests
{
    [Fact]
    public void TheReadmeExamplePrintsColumnsAndCarriersOfTheSampleData()
    {
        using var standIn = new StandIn();
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            // The outer array is Invoke's parameter list, so Main receives one argument: the
            // connection string.
            Assembly.Load("Example").EntryPoint!.Invoke(null, [new[] { standIn.ConnectionString }]);
        }
        finally
        {
            Console.SetOut(console);
        }

        // Blank lines are dropped, so the count of 5 covers only printed text.
        var lines = output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Assert.StartsWith("Columns: _FF_Floor, _FF_Function, _FF_Remarks, arrivaldatetime, badgenumber", lines[0]);
        Assert.Equal("carriertype=1 | ctype=Employee | lastname=de Vries | objectid=101 | personnelnr=E001 | badgenumber=1001 | _FF_Floor=3", lines[1]);
        Assert.Equal(5, lines.Length);
        Assert.Equal("Carrier 101: de Vries, badge 1001, Function=Engineer, Floor=3", lines[4]);
    }
}
