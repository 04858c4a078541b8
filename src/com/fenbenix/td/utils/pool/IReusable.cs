/*
 * Pooled-object contract: release (optionally forced), delete, check IsReleasable, read
 * DeleteOnRelease and hook the BecameUnused handler.
 */
using System;

namespace com.fenbenix.td.utils.pool
{
    public interface IReusable
    {
        bool DeleteOnRelease { get; }

        EventHandler BecameUnused { get; set; }

        void Release(bool force = false);

        void Delete();

        bool IsReleasable { get; }

    }
}
