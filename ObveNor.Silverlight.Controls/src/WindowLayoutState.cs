/*
 * Window layout states numbered from 1, so default 0 is none.
 */
namespace ObveNor.Silverlight.Controls
{
    public enum WindowLayoutState { Floating = 1, Docked = 2, NoUI = 3, Hidden = 4 }
}
