/*
 * Marker PropertyAttribute with no data, only identifying the fields it decorates.
 */
using UnityEngine;

namespace CyviRa.Utilities
{
    public class RootSquaredAttribute:PropertyAttribute
    {
        public RootSquaredAttribute()
        {

        }
    }
}
