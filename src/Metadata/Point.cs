namespace CA.Core.Metadata
{
    /// <summary>
    /// A point of a <see cref="Polygon"/>.
    /// </summary>
    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }
    }
}
