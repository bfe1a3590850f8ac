/*
 * A Panel subclass that cannot be instantiated, because its constructor always throws
 * NotSupportedException.
 */
using System.Windows.Forms;

namespace com.torrimex.mobilestubs
{
    // mobile stub
    public class MgRadioPanel : Panel
    {
         public MgRadioPanel()
         {
            throw new System.NotSupportedException();
         }
    }
}
