using System;
using System.Text;

/// <summary>
/// Render the text given on the command line, or all of standard input, for Unity's UI\Text Component
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Console.InputEncoding = Console.OutputEncoding = new UTF8Encoding(false);
        if (args.Length > 0)
            Console.WriteLine(PersianRenderer.RenderStr(string.Join(" ", args)));
        else
            Console.Write(PersianRenderer.RenderStr(Console.In.ReadToEnd()));
    }
}
