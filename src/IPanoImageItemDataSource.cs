/*
 * Indexed collection of panorama items with reverse index lookup and a separate list of items for
 * exploration.
 */
using System.Collections.Generic;


public interface IPanoImageItemDataSource
{
    int Count ();

    IPanoImageItem PanoImageItemAt (int idx);

    int IndexOfItem (IPanoImageItem item);

    List<IPanoImageItem> ItemsForExploration ();
}
