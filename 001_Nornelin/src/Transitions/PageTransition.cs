using System;
using System.Collections.Generic;
using Windows.UI.Xaml.Navigation;

namespace Nornelin.Transitions
{
    public class PageTransition
    {
        /// <summary>
        /// Two transitions are equal when their Id values match, whatever their DisplayName; a null
        /// or non-PageTransition argument makes "as" yield null, so the result is false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as PageTransition;
            return other != null && other.Id.Equals(Id);
        }

        /// <summary>
        /// Id is what Equals compares; the predefined transitions use 0 through 4.
        /// </summary>
        public int Id { get; set; }

        public string DisplayName { get; set; }        
    }

    public class PageTransitions
    {
        /// <summary>
        /// Builds a fresh array on every read, holding four predefined transitions with Ids 0 to 3.
        /// </summary>
        public static PageTransition[] List
        {
            get
            {
                return new PageTransition[]
                {
                    None,
                    HorizontalSlide,
                    VerticalSlide,
                    HorizontalTurnstyle
                };
            }
        }


        /// <summary>
        /// Each getter creates a new object per call, so two reads are different references yet
        /// compare equal through Equals: None.Equals(None) is true, since both have Id 0.
        /// </summary>
        public static PageTransition None
        {
            get
            {
                return new PageTransition() { Id = 0, DisplayName = "None" };
            }
        }

        public static PageTransition HorizontalSlide
        {
            get
            {
                return new PageTransition() { Id = 1, DisplayName = "Horizontal slide" };
            }
        }
        
        public static PageTransition VerticalSlide
        {
            get
            {
                return new PageTransition() { Id = 2, DisplayName = "Vertical slide" };
            }
        }

        public static PageTransition HorizontalTurnstyle
        {
            get
            {
                return new PageTransition() { Id = 3, DisplayName = "Horizontal turn page" };
            }
        }

        public static PageTransition VerticalTurnstyle
        {
            get
            {
                return new PageTransition() { Id = 4, DisplayName = "Vertical turn page" };
            }
        }
    }

}
