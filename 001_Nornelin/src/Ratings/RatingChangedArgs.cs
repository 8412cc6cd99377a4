/*
 * Event data that carries one settable integer rating value.
 */
using System;

namespace Nornelin.Ratings
{
    public class RatingChangedArgs:EventArgs
    {
        public int NewRating { get; set; }
    }
}
