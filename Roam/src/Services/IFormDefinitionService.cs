/*
 * Saves one parsed form and returns a set of strings, so duplicate entries collapse.
 */
using System.Collections.Generic;
using Roam.MobileBpdParsers.DataTransferObjects;

namespace Roam.Services
{
    public interface IFormDefinitionService
    {
        ISet<string> SaveForm(FormDto formDto);
    }
}
