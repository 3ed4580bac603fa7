namespace Transport
{
	using System;

	public class StateMessenger : IStateMessenger
	{

	    const int MaxBytes = 512;
        
		public StateMessenger()
		{
		}
        
        #region Local utilities Functions
   
        public void SendStateToUI(String message)
        {
            using(MemoryMappedFileStream memoryMappedFileStream = new MemoryMappedFileStream("RPMtoUI", MaxBytes, MemoryProtection.PageReadWrite))
            {
                memoryMappedFileStream.MapViewToProcessMemory(0, MaxBytes);
                memoryMappedFileStream.Write(System.Text.Encoding.ASCII.GetBytes(message+"\0"), 0, message.Length+1);
            }
        }

        public String GetStateFromUI()
        {
            using(MemoryMappedFileStream memoryMappedFileStream = new MemoryMappedFileStream("UItoRPM", MaxBytes, MemoryProtection.PageReadWrite))
            {
                memoryMappedFileStream.MapViewToProcessMemory(0, MaxBytes);
                byte[] buffer = new byte[MaxBytes];
                memoryMappedFileStream.Read(buffer, 0, buffer.Length);
                memoryMappedFileStream.CloseMapHandle();
                String retString = System.Text.Encoding.ASCII.GetString(buffer, 0, buffer.Length);
                retString = retString.Substring(0,retString.IndexOf('\0'));
                return retString;
            }
        }
        
        public void SetStateTo(String message)
        {
            using(MemoryMappedFileStream memoryMappedFileStream = new MemoryMappedFileStream("UItoRPM", MaxBytes, MemoryProtection.PageReadWrite))
            {
                memoryMappedFileStream.MapViewToProcessMemory(0, MaxBytes);
                memoryMappedFileStream.Write(System.Text.Encoding.ASCII.GetBytes(message+"\0"), 0, message.Length+1);
            }
        }
        
        #endregion
	}
}
