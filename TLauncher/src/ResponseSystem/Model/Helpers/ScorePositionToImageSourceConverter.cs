/*
 * Chooses the applause image path for a rank icon. There are five places, each with a plain
 * variant and an "equal" variant for ties. Any other rank returns UnsetValue, so the bound image
 * falls back to its default.
 */
using System;
using System.Windows;
using System.Windows.Data;
using ResponseSystem.Model.Data;
using GalaSoft.MvvmLight.Ioc;


namespace ResponseSystem.Model.Helpers
{
    public class ScorePositionToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws on null or on a value that is not this enum, so the binding
            // source must always supply a RankIconType.
            RankIconType rank = (RankIconType)value;

            switch (rank)
            {
                case RankIconType.First:
                    return ImageFilePaths.Applause_1stRank;
                case RankIconType.Second:
                    return ImageFilePaths.Applause_2ndRank;
                case RankIconType.Third:
                    return ImageFilePaths.Applause_3rdRank;
                case RankIconType.Fourth:
                    return ImageFilePaths.Applause_4thRank;
                case RankIconType.Fifth:
                    return ImageFilePaths.Applause_5thRank;
                case RankIconType.FirstEqual:
                    return ImageFilePaths.Applause_1stRankEqual;
                case RankIconType.SecondEqual:
                    return ImageFilePaths.Applause_2ndRankEqual;
                case RankIconType.ThirdEqual:
                    return ImageFilePaths.Applause_3rdRankEqual;
                case RankIconType.FourthEqual:
                    return ImageFilePaths.Applause_4thRankEqual;
                case RankIconType.FifthEqual:
                    return ImageFilePaths.Applause_5thRankEqual;
                // Any rank outside the ten listed cases ends up here, so no image path is given.
                default:
                    return DependencyProperty.UnsetValue;
            }
        }

        /// <summary>
        /// One-way only; an image cannot be mapped back to a rank.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

    }
}
