using System;
using Windows.Devices.Input;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Client.ELNONIX.DAO;
using Client.ELNONIX.Managers;
using Client.ELNONIX.Objects;

namespace Nornelin.Categories
{
    /// <summary>
    /// Узел списка панели категорий, для отображения создания новой или переименования существующей пользовательской категории
    /// </summary>
    public sealed partial class CategoryEditControl
    {
        #region Components

        /// <summary>
        /// Событие, вызываемое после получения фокуса текстом имени категории
        /// Необходимо, чтобы обработать активацию визуальных переходов на сенсорных экранах, только после фиксации фокуса в текстовом поле
        /// </summary>
        public event RoutedEventHandler NameGotFocus;

        /// <summary>
        /// Событие, вызываемое после потери фокуса текстом имени категории
        /// Необходимо, чтобы завершить редактирование или создание имени категории
        /// </summary>
        public event EventHandler NameLostFocus;

        /// <summary>
        /// Событие, вызываемое после завершения вводом текста нового имени
        /// Необходимо для активации кнопки смены имени
        /// </summary>
        public event TextChangedEventHandler NameChanged;

        /// <summary>
        /// Метод, вызывающий событие, соответствующее изменению текста
        /// </summary>
        /// <param name="sender"> Инициатор прерывания </param>
        /// <param name="e"> Аргументы прерывания </param>
        private void OnNameChanged(object sender, TextChangedEventArgs e)
        {
            // The handler is copied first so that an unsubscribe between the null check and the
            // call cannot cause a null reference.
            var tempTextChanged = NameChanged;

            if (tempTextChanged != null)
                tempTextChanged(sender, e);
        }

        /// <summary>
        /// Модель данных редактируемой категории
        /// </summary>
        public Category Category
        {
            set
            {
                // Copies the fields into a new object, so edits through the binding touch only
                // this copy until Save sends it.
                _category = new Category {Id = value.Id, Kind = value.Kind, Name = value.Name, Version = value.Version};
                DataContext = _category;
            }
        }

        /// <summary>
        /// Признак создаваемой пользовательской категории
        /// </summary>
        public bool IsNew
        {
            set
            {
                _isNew = value;
                if (_isNew)
                {
                    // A new category gets a fresh Id and the UserCreated kind, and this replaces any
                    // category set earlier, so setting IsNew after Category discards that
                    // category.
                    _category = new Category {Id = Guid.NewGuid(), Kind = CategoryKind.UserCreated};
                    DataContext = _category;
                }
            }
        }

        /// <summary>
        /// Метод, вызывающий событие, соответствующее потере фокуса текстом именем категории
        /// </summary>
        private void OnNameLostFocus()
        {
            var tempTextLostFocus = NameLostFocus;

            if (tempTextLostFocus != null)
                tempTextLostFocus(this, EventArgs.Empty);
        }

        /// <summary>
        /// Метод, вызывающий событие, соответствующее получению фокуса текстом имени категории
        /// </summary>
        private void OnNameGotFocus()
        {
            var tempTextGotFocus = NameGotFocus;

            if (tempTextGotFocus != null)
                tempTextGotFocus(this, new RoutedEventArgs());
        }

        #endregion

        #region Connectivity

        /// <summary>
        /// Конструктор класса узла списка категорий
        /// </summary>
        public CategoryEditControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Обработчик получения фокуса компонентом поля имени узла списка
        /// </summary>
        /// <param name="sender"> Инициатор события </param>
        /// <param name="e"> Аргументы события </param>
        private void GotFocusHandler(object sender, RoutedEventArgs e)
        {
            // The event is raised only for touch or pen input, as recorded by the last
            // PointerEntered; mouse focus changes raise nothing.
            if (_isTouch)
                OnNameGotFocus();
        }

        /// <summary>
        /// Обработчик потери фокуса компонентом поля имени узла списка
        /// </summary>
        /// <param name="sender"> Инициатор события </param>
        /// <param name="e"> Аргументы события </param>
        private void LostFocusHandler(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Обработчик получения курсора (компонента управления Pointer) на компоненте поля имени узла списка
        /// </summary>
        /// <param name="sender"> Инициатор события </param>
        /// <param name="e"> Аргументы события </param>
        private void PointerEnteredHandler(object sender, PointerRoutedEventArgs e)
        {
            // Any device other than a mouse, such as touch or pen, counts as touch.
            _isTouch = e.Pointer.PointerDeviceType != PointerDeviceType.Mouse;
        }

        /// <summary>
        /// Команда, запускающая отправку модификации категории на сервер
        /// </summary>
        public async void Save()
        {
            // The IsNew flag decides insert versus update; without it set, the copied category is
            // sent as an update.
            if (_isNew)
            {
                await new CategoryManager().Insert(_category);
            }
            else
            {
                await new CategoryManager().Update(_category);
            }
        }

        /// <summary>
        /// Обработчик события генерации компонентом поля имени события, соответствующего завершению ввода изменений
        /// </summary>
        /// <param name="sender"> Инициатор события </param>
        /// <param name="e"> Аргументы события </param>
        private void NameTextChangedHandler(object sender, TextChangedEventArgs e)
        {
            OnNameChanged(sender, e);
        }

        #endregion

        #region Support

        /// <summary>
        /// Модель данных редактируемой категории
        /// </summary>
        private Category _category;

        /// <summary>
        /// Признак создаваемой пользовательской категории
        /// </summary>
        private bool _isNew;

        /// <summary>
        /// Признак сенсорного взаимодействия
        /// </summary>
        private bool _isTouch;

        #endregion
    }
}
