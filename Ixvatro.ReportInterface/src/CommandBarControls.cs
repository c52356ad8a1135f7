/*
 * Controls on a command bar, looked up by string key. Add returns a general control, while
 * AddButton and AddPopup return typed button and popup wrappers, and each takes a ControlType.
 */
namespace Ixvatro.ReportInterface
{
    public abstract class CommandBarControls
    {
        public abstract CommandBarControl this[string index]
        {
            get;
        }
        public abstract CommandBarControl Add(ControlType type);
        public abstract CommandBarButton AddButton(ControlType type);
        public abstract CommandBarPopup AddPopup(ControlType type);
    }
}
