using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Data;
using Client.ELNONIX.Objects;

namespace Nornelin.Categories
{
    /// <summary>
    /// Конвертер, соответствующий установке свойства "Видимость" в зависимости от признака того, является ли категория системной
    /// </summary>
    public class CategoryEditConverter : IValueConverter
    {
        /// <summary>
        /// Метод, соответствующий преобразованию признака типа категории в признак видимости компонента
        /// </summary>
        /// <param name="value"> Преобразуемое свойство </param>
        /// <param name="targetType"> Тип результата преобразования </param>
        /// <param name="parameter"> Параметры преобразования </param>
        /// <param name="language"> Язык локализации </param>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Kind 255 is the only value that shows the element; every other kind collapses it.
            // The value must be a boxed CategoryKind, or the cast throws.
            return (int) (CategoryKind) value == 255
                       ? Visibility.Visible
                       : Visibility.Collapsed;
        }

        /// <summary>
        /// Метод, соответствующий преобразованию признака видимости компонента в соответствующий признак типа категории
        /// </summary>
        /// <param name="value"> Преобразуемое свойство </param>
        /// <param name="targetType"> Тип результата преобразования </param>
        /// <param name="parameter"> Параметры преобразования </param>
        /// <param name="language"> Язык локализации </param>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Binding is one-way only; a two-way binding through this converter would throw.
            throw new NotImplementedException();
        }
    }
}
