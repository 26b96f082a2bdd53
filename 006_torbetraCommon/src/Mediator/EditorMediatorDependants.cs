/*
 * ВРЕМЕННО, до подключения Mediator/EditorMediator.cs (окно редактора): сериализаторам нужен
 * только общий список зависимых контролов EditorMediator.dependantControls. Файл удаляется,
 * когда EditorMediator.cs входит в сборку.
 */
using torbetra.Common.View;

namespace torbetra.Common.Mediator
{
    public class EditorMediator
    {
        public static DependantControl dependantControls = new DependantControl();
    }
}
