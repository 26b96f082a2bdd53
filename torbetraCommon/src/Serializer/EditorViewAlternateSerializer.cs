/*
 * Чтение страниц отчёта, которые обычный разбор пропускает: страница, удалённая из модели
 * (IsRemoved), в файле может остаться - её элемент пропускается целиком.
 */
using System.Xml;
using torbetra.Common.ControlModel;

namespace torbetra.Common.Serializer
{
    public class EditorViewAlternateSerializer
    {
        public EditorViewAlternateSerializer(string fileName)
        {
        }

        /// <summary>
        /// Возвращает true, если страница прочитана здесь и обычный разбор её читать не должен
        /// </summary>
        public bool Deserialize(XmlReader reader, Page page)
        {
            if (!page.IsRemoved) return false;
            page.IsShownPanel = false;
            reader.Skip();
            return true;
        }
    }
}
