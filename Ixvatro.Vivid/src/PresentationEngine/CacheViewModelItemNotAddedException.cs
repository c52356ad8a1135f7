/*
 * Exception reporting that a cube-item view model could not be added, with the item carried in
 * Item. Besides the standard message and inner-exception constructors, one constructor takes only
 * the item, and the class writes Item into its serialized state.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.PresentationEngine
{
    [Serializable]
    public class CacheViewModelItemNotAddedException : Exception
    {
        public CubeItemCacheViewModel Item { get; set; }

        public CacheViewModelItemNotAddedException() { }

        public CacheViewModelItemNotAddedException(string exceptionInfo)
            : base(exceptionInfo) { }

        public CacheViewModelItemNotAddedException(string exceptionInfo, Exception innerException)
            : base(exceptionInfo, innerException) { }

        /// <summary>
        /// Sets only Item, so the message stays the base default.
        /// </summary>
        public CacheViewModelItemNotAddedException(CubeItemCacheViewModel item)
        {
            Item = item;           
        }

        protected CacheViewModelItemNotAddedException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
            Item = (CubeItemCacheViewModel)serializationInfo.GetValue("Item", typeof(CubeItemCacheViewModel));
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // A null info is rejected with ArgumentNullException before anything is written.
            if (info == null)
                throw new System.ArgumentNullException("info");
            // Item is stored under the key "Item" ahead of the base state.
            info.AddValue("Item", this.Item);

            // MUST call through to the base class to let it save its own state
            base.GetObjectData(info, context);
        }
    }
}
