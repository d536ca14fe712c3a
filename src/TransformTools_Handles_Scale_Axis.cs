/*
 * Axis scale handle that keeps the base handle behavior unchanged.
 */
using TransformableObjects;
using UnityEngine;
using VRTK;

public class TransformTools_Handles_Scale_Axis : TransformTools_Handles_Base
{
}
