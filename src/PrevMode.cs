/*
 * Lists preview modes; directDraw, valued 0, is the only one.
 */
namespace RENNEZO
{
    public enum PrevMode
    {
        directDraw
    }
}
