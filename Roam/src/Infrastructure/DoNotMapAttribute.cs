/*
 * Empty marker attribute that the form DTOs place on nested objects and some ids.
 */
using System;

namespace Roam.Infrastructure
{
    public class DoNotMapAttribute : Attribute { }
}
