/*
 * Standard handle that keeps the base handle behavior without changes.
 */
using TransformableObjects;
using UnityEngine;
using VRTK;

public class TransformTools_Handles_Standard : TransformTools_Handles_Base
{
}
