/*
 * Adds no members and runs the inherited map view in edit mode too.
 */
using UnityEngine;

namespace SOLNEVO
{
    [ExecuteAlways]
    public class HexMapWritableView : HexMapView
    {

    }
}
