/*
 * Adds no members, so it behaves exactly as TransformTool_Base.
 */
namespace TransformableObjects
{
    public class TransformTool_Rotate : TransformTool_Base
    { }
}
