/*
 * Переход к другой странице отчёта.
 */
using System;
using torbetra.Common.ControlModel;

namespace torbetra.Common.Control
{
    public class NavigateEventArgs : EventArgs
    {
        public Page newPage;
    }
}
