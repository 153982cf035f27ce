/*
 * Holds a loading flag, an error flag and a progress number, each written through the base class
 * SetValue with its backing field.
 */
namespace AnalyzeUI.Engine.Models.Data
{
    public class DataNodeLoading : LUE.Binder.Model
    {
        public bool IsLoading
        {
            get => this.isLoading;
            set => this.SetValue(ref this.isLoading, value);
        }

        public bool IsError
        {
            get => this.isError;
            set => this.SetValue(ref this.isError, value);
        }

        public double Progress
        {
            get => this.progress;
            set => this.SetValue(ref this.progress, value);
        }

        private bool isLoading;
        private bool isError;
        private double progress;
    }
}
