/*
 * Runs the library's collage steps for one Settings object on the calling thread, sharing one
 * progress callback. CreateImageList always comes first, followed either by the full collage and
 * BuildSzi or by the preview.
 */
using System;
using CollageLib;
using CollageLib.Collage.Model;

namespace CollageMakerNet
{
    public class Worker
    {
        public void CreateCollage(Settings settings, Action<int> updateProgress)
        {
            var collageFacade = new CollageFacade(settings);
            collageFacade.CreateImageList(updateProgress);
            collageFacade.CreateCollage(updateProgress);
            collageFacade.BuildSzi(updateProgress);
        }
        public void CreatePreview(Settings settings, Action<int> updateProgress)
        {
            var collageFacade = new CollageFacade(settings);
            collageFacade.CreateImageList(updateProgress);
            collageFacade.CreatePreview(updateProgress);
        }
    }
}
