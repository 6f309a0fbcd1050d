/*
 * Attaches one non-empty string id to an interface; a null or empty id throws
 * ArgumentNullException.
 */
using System;

[AttributeUsage(AttributeTargets.Interface, AllowMultiple = false)]
public sealed class ContractIdAttribute : Attribute
{
  private string id;


  public ContractIdAttribute(string id)
  {
    if (string.IsNullOrEmpty(id))
      throw new ArgumentNullException("id");

    this.id = id;
  }


  public string Id()
  {
    return this.id;
  }
}
