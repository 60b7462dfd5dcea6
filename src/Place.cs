namespace Local
{
    /// <summary>
    /// A saved place: a name and the box around it that its range covers; kept as XML in
    /// Settings.PlaceList.
    /// </summary>
    public class Place
    {
        public int Margin { get; set; }
        public bool SelectF { get; set; }
        public double RangeLatitudeMax { get; set; }
        public double RangeLatitudeMin { get; set; }
        public double RangeLongitudeMax { get; set; }
        public double RangeLongitudeMin { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string ViewcellF { get; set; }
    }
}
