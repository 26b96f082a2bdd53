/*
 * Перечисления модели формы.
 */
namespace torbetra.Common.ControlModel
{
    /// <summary>Тип данных простого поля</summary>
    public enum SimpleDataType { String, Integer, Double, DateTime, Bool }

    /// <summary>Запись логического значения в отчёт: true/false или Да/Нет</summary>
    public enum BoolSerializtionType { truefalse, yesno }

    /// <summary>Тип ячейки таблицы</summary>
    public enum GridCellType { String, Integer, Double, Date, Check, List, Label, Text, FixedValue, CellNumber, CellString }

    /// <summary>Режим работы с отчётом</summary>
    public enum ViewType { Constructor, Editor }

    /// <summary>Назначение формулы ячейки</summary>
    public enum FormulaType { None, Calculate, Validate }

    /// <summary>Сравнение значения ячейки при проверке</summary>
    public enum ComparisonType { Eq, NotEq, Gt, Ge, Ls, Le }

    /// <summary>С чем сравнивается значение ячейки: с числом или с результатом формулы</summary>
    public enum ComparisonValueType { Value, Formula }

    /// <summary>Отслеживаемое состояние флажка (сравнивается с текстом значения True/False)</summary>
    public enum Check_State { None, True, False }

    /// <summary>Вид управляющего контрола мета-контрола</summary>
    public enum TypeControl { check, combo }

    /// <summary>Свойство, которым управляет мета-контрол</summary>
    public enum PropertiesElement { Visible }

    /// <summary>Чем задаются отслеживаемые значения</summary>
    public enum ItemsTypeMode { Values }

    /// <summary>Шрифт печати</summary>
    public enum PrintingFont { TNR, Arial, Courier }

    /// <summary>Вид печатной формы</summary>
    public enum PrintingType { Standard, Template }

    /// <summary>Вид элемента печати</summary>
    public enum PrintItemType { Element, Template, Table, TableCollection, CollectionItem }

    /// <summary>Вид элемента печатной таблицы</summary>
    public enum PrintTableItemType { Element, Template }

    /// <summary>Вертикальное выравнивание при печати</summary>
    public enum VerticalAlignment { Top, Center, Bottom }
}
