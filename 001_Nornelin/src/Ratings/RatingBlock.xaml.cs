/*
 * Shows a five-star rating with a name label and an optional count, drawing each star as full,
 * half or gray from an integer rating in which each star is worth two points. Assigning Rating, or
 * the control's Loaded event, calls SetImages, which picks each star's image for the current
 * StarsSize. SetImages also stores each star's own point value (2, 4, 6, 8, 10) in its
 * DataContext. When StarsAreClickable is true, tapping a star copies that value into Rating, which
 * redraws the stars, and then raises RatingChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Input;

namespace Nornelin.Ratings
{
    public partial class RatingBlock
    {
        /// <summary>
        /// Raised only from a star tap; assigning Rating in code redraws the stars without raising
        /// it.
        /// </summary>
        public event EventHandler<RatingChangedArgs> RatingChanged;
        
        public RatingBlock()
        {
            InitializeComponent();
            // Drawing again on Loaded picks up a StarsSize assigned after construction, since the
            // Rating setter may have drawn with the earlier size.
            Loaded += ControlLoadedHandler;
            DefineTaps();
        }

        private void DefineTaps()
        {
            // StarImagesList builds a new list on each access, but it holds the same five Image
            // elements, so these handlers stay attached.
            foreach (var star in StarImagesList)
            {
                star.Tapped += StarTapHandler;
            }
        }

        private void StarTapHandler(object sender, TappedRoutedEventArgs args)
        {
            // Taps are ignored unless StarsAreClickable has been set to true.
            if (!StarsAreClickable)
                return;
            var starImageSender = (Image) sender;
            // The DataContext holds the star's point value written by SetImages, so tapping the
            // third star gives Rating 6 and three full stars.
            Rating = (int) starImageSender.DataContext;
            OnRatingChanged(this, new RatingChangedArgs {NewRating = Rating});
        }

        private void OnRatingChanged(object sender, RatingChangedArgs e)
        {
            // Skips the call when nothing has subscribed.
            if (RatingChanged != null)
                RatingChanged(sender, e);
        }

        /// <summary>
        /// The attribute is only metadata, so the property starts false until it is assigned.
        /// </summary>
        [DefaultValue(false)]
        public bool StarsAreClickable { get; set; }

        [DefaultValue(2)]
        public StarSize StarsSize { get; set; }

        public enum StarSize
        {
            Big = 1,
            Medium = 2,
            Small = 3
        }

        private void ControlLoadedHandler(object sender, RoutedEventArgs e)
        {
            SetImages();
        }


        private bool _showRatingsNumber;
        /// <summary>
        /// The attribute does not run this setter, so both text blocks keep their markup visibility
        /// until a value is assigned.
        /// </summary>
        [DefaultValue(true)]
        public bool ShowRatingsNumber
        {
            get { return _showRatingsNumber; }
            set
            {
                _showRatingsNumber = value;
                if (!_showRatingsNumber)
                {
                    RatingsNumberTextBlock.Visibility = Visibility.Collapsed;
                    RatingsNumberLegendTextBlock.Visibility = Visibility.Collapsed;
                }
                else
                {
                    RatingsNumberTextBlock.Visibility = Visibility.Visible;
                    RatingsNumberLegendTextBlock.Visibility = Visibility.Visible;
                }
            }
        }

        public string DisplayName
        {
            get { return RatingNameTextBlock.Text; }
            set { RatingNameTextBlock.Text = value; }
        }

        public int RatingsNumber
        {
            // int.Parse throws if the text block's content is not an integer.
            get { return int.Parse(RatingsNumberTextBlock.Text); }
            set { RatingsNumberTextBlock.Text = value.ToString(); }
        }

        private int _rating;
        public int Rating
        {
            get { return _rating; }
            set
            {
                _rating = value;
                // Every assignment redraws all five stars, even when the value is unchanged.
                SetImages();
            }
        }

        private string WHITE_STAR_PATH
        {
            get
            {
                return "/Images/star.white.png";
            }
        }

        private string HALF_STAR_PATH
        {
            get
            {
                return "/Images/star.half.png";
            }
        }
        
        private const string GRAY_STAR_PATH = "/Images/star.gray.png";


        private string WHITE_STAR_BIG_PATH
        {
            get
            {
                return "/Images/star.white.big.png";
            }
        }
        
        private string HALF_STAR_BIG_PATH
        {
            get
            {
                return "/Images/star.half.big.png";
            }
        }

        private const string GrayStarBigPath = "/Images/star.gray.big.png";


        private string WHITE_STAR_SMALL_PATH
        {
            get
            {
                return "/Images/star.white.small.png";
            }
        }

        private string HALF_STAR_SMALL_PATH
        {
            get
            {
                return "/Images/star.half.small.png";
            }
        }

        private const string GrayStarSmallPath = "/Images/star.gray.small.png";
        
        /// <summary>
        /// Big and Small have their own images, while Medium and any other value fall to the
        /// default branch.
        /// </summary>
        private string HalfStarPath
        {
            get
            {
                switch (StarsSize)
                {
                    case StarSize.Big:
                        return HALF_STAR_BIG_PATH;
                    case StarSize.Small:
                        return HALF_STAR_SMALL_PATH;
                    default:
                        return HALF_STAR_PATH;
                }
            }
        }

        private string GrayStarPath
        {
            get
            {
                switch (StarsSize)
                {
                    case StarSize.Big:
                        return GrayStarBigPath;
                    case StarSize.Small:
                        return GrayStarSmallPath;
                    default:
                        return GRAY_STAR_PATH;
                }
            }
        }

        private string WhiteStarPath
        {
            get
            {
                switch (StarsSize)
                {
                    case StarSize.Big:
                        return WHITE_STAR_BIG_PATH;
                    case StarSize.Small:
                        return WHITE_STAR_SMALL_PATH;
                    default:
                        return WHITE_STAR_PATH;
                }
            } 
        }

        private List<Image> StarImagesList
        {
            get { return new List<Image> {Star1, Star2, Star3, Star4, Star5}; }
        }

        private static readonly Uri _baseUri = new Uri("ms-appx:///");

        /// <summary>
        /// This is the width each bitmap is decoded at: 37 for Big, 28 for Medium and 20 for any
        /// other value.
        /// </summary>
        private int PixelWidth
        {
            get
            {
                switch (StarsSize)
                {
                    case StarSize.Big:
                        return 37;
                    case StarSize.Medium:
                        return 28;
                    default:
                        return 20;
                }
            }
        }

        private void SetImages()
        {
            var stars = StarImagesList;
            // Two points are taken off per star in order. For Rating 7 the counter is 5, 3 and 1,
            // so the first three stars are full. The fourth star reaches -1 and is half, and the
            // fifth reaches -3 and is gray.
            var effectiveCounter = Rating;
            var starNumber = 2;
            foreach (var star in stars)
            {
                // This is the rating a tap on the star will set: 2 for the first star, up to 10
                // for the fifth.
                star.DataContext = starNumber;
                starNumber += 2;
                effectiveCounter -= 2;
                // A non-negative remainder means this star's two points are covered. Exactly -1
                // means one point is left, which shows as a half star. Anything lower shows as
                // gray.
                if (effectiveCounter >= 0)
                    star.Source = new BitmapImage(new Uri(_baseUri, WhiteStarPath)){DecodePixelWidth = PixelWidth};
                else if (effectiveCounter == -1)
                        star.Source = new BitmapImage(new Uri(_baseUri, HalfStarPath)) { DecodePixelWidth = PixelWidth };
                else star.Source = new BitmapImage(new Uri(_baseUri, GrayStarPath)) { DecodePixelWidth = PixelWidth };
            }
        }

    }
}
