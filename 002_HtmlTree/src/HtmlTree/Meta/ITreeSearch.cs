/*
 * An empty marker interface, plus a generic form with two FindByProperty lookups, one by string
 * and one by predicate.
 */
using System;


namespace HtmlTree.Meta
{
    public interface ITreeSearch
    {
    }

    public interface ITreeSearch<T> : ITreeSearch
    {
        T FindByProperty(string property);
        T FindByProperty(Predicate<T> pred);        
    }
}
