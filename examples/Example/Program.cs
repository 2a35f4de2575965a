namespace Example
{
    using CA.Core;
    using CA.Core.Text;

    using Telvonex.DependencyInjection;

    /// <summary>
    /// Does the host program's part: builds the container over CA.Core and runs a few jobs on the
    /// arguments. Usage: Example.exe VERSION1 VERSION2 BYTES
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3 || !long.TryParse(args[2], out var bytes))
            {
                Console.Error.WriteLine("usage: Example.exe VERSION1 VERSION2 BYTES (BYTES a whole number)");
                return 2;
            }

            ServiceResolver.Build(new[] { typeof(SoftwareVersion).Assembly });

            var first = new SoftwareVersion(args[0]);
            var second = new SoftwareVersion(args[1]);
            var comparison = first.CompareTo(second);
            Console.WriteLine($"{first} {(comparison < 0 ? "<" : comparison > 0 ? ">" : "==")} {second}");
            Console.WriteLine($"{bytes} bytes = {DataSizeToString.GetByteSizeText(bytes)}");
            return 0;
        }
    }
}
