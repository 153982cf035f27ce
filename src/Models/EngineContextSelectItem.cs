/*
 * Wraps an engine context for a selectable list; until set, IsSelected defaults to true once the
 * context has stopped working.
 */
using LUE.Binder;

namespace AnalyzeUI.Engine.Models
{
    public class EngineContextSelectItem : Model
    {
        public EngineContextSelectItem(EngineContext engineContext)
        {
            EngineContext = engineContext;
        }

        public EngineContext EngineContext { get; }

        public bool IsSelected { get => GetValue(() => !EngineContext.IsWorking); set => SetValue(value); }
    }
}
