/*
 * Has no fields, so serializing it stores nothing.
 */
using System;

[Serializable]
public class MazeConnections
{
}
