/*
 * Declares a single method that takes an ImportFile and returns a Boolean result.
 */
using System;

namespace Import
{
  public interface IExternalFileHandler
  {
    Boolean GetModel(ImportFile file);
  }
}
