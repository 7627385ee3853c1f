/*
 * Declares an attribute that holds no data and sets nothing.
 */
using System;

namespace PrisaZo.Scenes.Attributes
{
    public class ExposeAlphaColorAttribute : Attribute
    {
        public ExposeAlphaColorAttribute()
        {
        }
    }
}
