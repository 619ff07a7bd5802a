using System.Diagnostics.CodeAnalysis;
using SydaRio.DtmManager.Parameter.DataModel.Common;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy
{
    [ExcludeFromCodeCoverage]
    public class WorkingCopyDirtyChecker
    {
        /// <summary>
        /// This can determine whether the path params is is Dirty.
        ///
        /// The <paramref name="dataModel"/> is passed so as to go down multiple levels of <see cref="IDataModel"/>
        /// decorators to check for WorkingCopyDecorators.
        ///
        /// The path is checked across all levels of WorkingCopyDecorators.
        /// </summary>
        /// <param name="dataModel"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsPathDirty(IDataModel dataModel, ElementPath path)
        {
            if (dataModel == null)
            {
                return false;
            }

            if (path == null)
            {
                return false;
            }

            bool isDirty = false;

            while (dataModel != null)
            {
                if (dataModel is IDataModelWorkingCopy wrappedDataModel)
                {
                    bool isWorkingCopyDirty = wrappedDataModel.IsPathDirty(path);

                    // A clean working copy passes the check on to the next inner level; a dirty
                    // one ends the loop.
                    if (isWorkingCopyDirty == false)
                    {
                        dataModel = dataModel.GetWrappedDataModel();
                        continue;
                    }

                    isDirty = true;
                    break;
                }

                // A model that returns itself here would keep this loop running forever. The loop
                // ends only on null or when a dirty working copy is found.
                dataModel = dataModel.GetWrappedDataModel();
            }

            return isDirty;
        }
    }
}
