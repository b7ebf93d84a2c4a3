/*
 * Source of feed items, handed over as one list through Datas.
 */
using Evmeria.Tordelin.Models;
using System.Collections.Generic;

public interface IListDataSource
{
    List<FeedData> Datas ();
}
