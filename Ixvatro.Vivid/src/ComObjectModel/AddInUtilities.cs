/*
 * Exposes a COM-visible object whose DrillthroughCompleteEvent is published through the
 * IAddInEvents source interface, so COM clients can sink it; FireEvent raises it with the workbook
 * and worksheet names and does nothing when there are no subscribers.
 */
using System.Runtime.InteropServices;

namespace Ixvatro.Vivid.ComObjectModel
{
    [ClassInterface(ClassInterfaceType.None), ComSourceInterfaces(typeof(IAddInEvents))]
    [ComVisible(true)]
    public class AddInUtilities : StandardOleMarshalObject, IAddInUtilities
    {     
        public event DrillthroughCompleteEventHandler DrillthroughCompleteEvent;

        public void FireEvent(string workbookName, string worksheetName)
        {
            if (DrillthroughCompleteEvent != null)
            {
                DrillthroughCompleteEvent(workbookName, worksheetName);
            }
        }

        public void DoSomething()
        {
            System.Windows.MessageBox.Show("In Addin!");
        }
    }
}
