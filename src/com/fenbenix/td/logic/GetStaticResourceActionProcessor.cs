/*
 * Returns the XML text for the static resource named by a ParamAction's parameter. An updated copy
 * from StatisticManager is used when one exists; otherwise the bundled TextAsset under
 * TEXT_RESOURCE_PATH is read and then unloaded. Any other action type, or an exception before the
 * result is set, returns the empty string.
 */
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;
using UnityEngine;

namespace com.fenbenix.td.logic
{
    public class GetStaticResourceActionProcessor : IActionProcessor
    {
        public const string TEXT_RESOURCE_PATH = "TextResources/XML/";

        public object Process(ServerAction action)
        {
            var paramAction = action as ParamAction;
            var res = string.Empty;
            if (paramAction != null)
            {
                try
                {
                    // A missing manager or a null result falls back to the bundled resource.
                    var xml = StatisticManager.Exists ? StatisticManager.Instance.GetUpdatedXml(paramAction.Param) : null;
                    if (xml == null)
                    {
                        // A missing resource gives a null asset, so reading its text throws and
                        // the empty catch leaves res empty.
                        TextAsset asset = (TextAsset)Resources.Load(TEXT_RESOURCE_PATH + paramAction.Param);
                        res = asset.text;

                        Resources.UnloadAsset(asset);
                    }
                    else
                    {
                        res = xml;
                    }
                }
                catch { }
            }

            return res;
        }

        public ITask StartProcess(ServerAction action)
        {
            throw new System.NotImplementedException();
        }
    }
}
