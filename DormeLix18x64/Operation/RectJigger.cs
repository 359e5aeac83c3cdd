/*
 * Drags a fixed-size rectangle polyline along with the cursor in an AutoCAD jig. The constructor
 * builds the polyline in the frame color at the given corner and keeps its size. On each sample,
 * Sampler reads a point measured from the polyline's first vertex; when the point has moved,
 * Update redraws the same polyline at it. The protected fields are shared with subclasses that use
 * them differently in Update.
 */
using System;

using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsSystem;
using Autodesk.AutoCAD.Runtime;

using RALRITIA.Common;
using RALRITIA.UI.Window;
using RALRITIA.UI.Entity;

using DormeLix.Presenter.Geometry;


namespace DormeLix.Operation
{
    class RectJigger : EntityJig
    {

        /// <summary>
        /// Holds the default origin until the first sample stores a cursor point.
        /// </summary>
        protected Point3d _mousePos;
        protected Point3d _initPos;
        protected double _width;
        protected double _height;
        public Entity Rect
        {
            get { return Entity; }
        }

        public RectJigger(Point3d leftBottom, double width, double height)
            : base(DwgHelper.GenerateRectangle(leftBottom, width, height, DwgHelper.FrameColor))
        {
            _initPos = leftBottom;
            _width = width;
            _height = height;
        }

        protected override bool Update()
        {
            // The sampled cursor point takes the place of the corner given to the constructor.
            // Width and height stay as given, so the rectangle moves but never resizes.
            DwgHelper.GenerateRectangle(_mousePos, _width, _height, this.Entity as Polyline);

            return (true);
        }


        /// <summary>
        /// Cancel ends the jig. A point equal to the last one returns NoChange, so Update is
        /// skipped. Any other point is stored for Update.
        /// </summary>
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions jigOpts = new JigPromptPointOptions("\n");
            // Using the polyline's first vertex as base point draws the drag line from the
            // rectangle's current corner.
            jigOpts.BasePoint = (this.Entity as Polyline).GetPoint3dAt(0);
            jigOpts.UseBasePoint = true;
            // Blank or null input is accepted as the end of input rather than rejected.
            jigOpts.UserInputControls = UserInputControls.GovernedByOrthoMode |
                                        UserInputControls.NullResponseAccepted |
                                        UserInputControls.Accept3dCoordinates |
                                        UserInputControls.AnyBlankTerminatesInput |
                                        UserInputControls.InitialBlankTerminatesInput |
                                        UserInputControls.GovernedByUCSDetect;
            PromptPointResult ppr = prompts.AcquirePoint(jigOpts);

            if (ppr.Status == PromptStatus.Cancel)
            {
                return (SamplerStatus.Cancel);
            }

            if (ppr.Value.Equals(_mousePos))
            {
                return (SamplerStatus.NoChange);
            }

            _mousePos = ppr.Value;

            return (SamplerStatus.OK);
        }
    }
}
