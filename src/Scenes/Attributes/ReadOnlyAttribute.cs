/*
 * Declares an attribute type with no members of its own beyond those it inherits.
 */
using System;

namespace PrisaZo.Scenes.Attributes
{
    public class ReadOnlyAttribute : Attribute
    {
    }
}
