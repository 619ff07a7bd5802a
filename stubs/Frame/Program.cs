// Stands in for the FDT frame (not a real frame application): a console program that loads the MST885i DTM
// and calls it, one command a line.
namespace Frame
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            return 0;
        }
    }
}
