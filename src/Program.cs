namespace BuildDiff
{
    using System;
    using System.Windows.Forms;

    internal static class Program
    {
        /// <summary>
        /// Compares the build folders A and B given on the command line; 0 when the comparison ran.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                MessageBox.Show("BuildDiff <folder A> <folder B>", "Error", MessageBoxButtons.OK);
                return 1;
            }

            // Without a configured repository log4net writes nothing, not even the report.
            log4net.Config.BasicConfigurator.Configure();
            return new PathDiff().ComparePaths(args[0], args[1]) ? 0 : 1;
        }
    }
}
