/*
 * Holds one placed model: its position, rotation in degrees and scale, from which getWorldMatrix
 * rebuilds a cached world matrix, but only for the parts whose dirty flags were set. The model is
 * drawn with BasicEffect, or, once InitAnimation has run, with a skinned effect fed by an
 * AnimationPlayer built from the model's Tag. The model also yields several collision shapes: a
 * model-space axis-aligned box, an oriented box, and a 20 by 20 grid of world-space cells, each
 * listing the triangles that reach into it. checkTriangleCollision narrows a query box by cell,
 * then by triangle range, then with an exact triangle/box test. Order matters: place the entity
 * before initTriangles, and call calcOrientedBox and drawBoundingBox(effect, device, colour)
 * before drawBoundingBox(). Sounds are played with volume from horizontal distance and pan from
 * their side of the camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using SkinnedModel;

namespace dortadex
{
    class WorldEntity
    {

        /// <summary>
        /// Type codes kept in entityType. The parameterless constructor leaves entityType at its
        /// default 0, which is the same as entity_worldentity.
        /// </summary>
        public const int entity_worldentity = 0, entity_creature = 1, entity_enemy = 2, entity_player = 3, entity_item = 4, entity_gate = 5;
        /// <summary>
        /// Offset applied in model space after scaling and before rotation, so it moves the mesh
        /// relative to the entity's pivot. It stays Identity until setModelTranslate is called.
        /// </summary>
        private Matrix modelPosMat = Matrix.Identity;
        public Model model;

        /// <summary>
        /// The flags start true so the first getWorldMatrix builds every part matrix.
        /// changedModelPos starts false because modelPosMat is already Identity.
        /// </summary>
        private bool changedScale = true;
        private bool changedPos = true;
        private bool changedRot = true;

        private float distanceToCam;

        /// <summary>
        /// Cached result of getWorldMatrix. setWorldMatrix and the DrawModel overload that takes a
        /// transform overwrite it without setting any flag, so getWorldMatrix keeps returning that
        /// value until a setter marks a change.
        /// </summary>
        private Matrix world;
        private Matrix scalingMat;
        private Matrix posMat;
        private Matrix rotMat;

        /// <summary>
        /// Per-axis offset in degrees, added to rotation when rotMat is built. capRotation never
        /// wraps it.
        /// </summary>
        private Vector3 modelRotation = new Vector3(0, 0, 0);
        private Vector3 modelTranslation = new Vector3(0, 0, 0);
        private bool changedModelPos = false;
        //animation variables
        private AnimationPlayer animationPlayer;
        private SkinningData skinningData;

        /// <summary>
        /// Degrees per axis. SetRotation and rotate keep each axis within [-360, 360] through
        /// capRotation.
        /// </summary>
        private Vector3 rotation = new Vector3(0, 0, 0);
        private Vector3 scaling = new Vector3(1, 1, 1);
        private Vector3 position = new Vector3(0, 0, 0);

        private bool isAnimated = false;

        /// <summary>
        /// Null until calcOrientedBox runs. updateBoxTransform and drawBoundingBox() read it.
        /// </summary>
        private OrientedBoundingBox oBox;
        /// <summary>
        /// AABB is in model space. AABBtran is rebuilt from it on every getAABBtrans call, so any
        /// value given to setTransformedAABB is replaced there.
        /// </summary>
        protected BoundingBox AABB;
        protected BoundingBox AABBtran;


        /// <summary>
        /// Stored by drawBoundingBox(effect, device, colour) for the parameterless overload to use.
        /// </summary>
        BasicEffect bbeffect;
        GraphicsDevice bbdevice;
        Color bblineColour;

        /// <summary>
        /// Both are written into every mesh effect on each draw, on the static path and the
        /// animated path alike.
        /// </summary>
        private float alpha = 1.0f;
        private Vector3 diffuse = new Vector3(1, 1, 1);
        /// <summary>
        /// Only stored and changed here; nothing in this class adds it to position.
        /// </summary>
        private Vector3 velocity = new Vector3(0,0,0);

        private Effect effect;

        private Texture2D texture;

        /// <summary>
        /// Addressed by list index in playSound and getSound, in the order addSound added them.
        /// </summary>
        protected List<Sound> sounds = new List<Sound>();

        protected int entityType;

        /// <summary>
        /// After initTriangles, holds world-space vertex positions; idcs holds triangles as indices
        /// into it.
        /// </summary>
        private List<Vector3> vtcs = new List<Vector3>();
        private List<Game1.TriangleVertexIndices> idcs = new List<Game1.TriangleVertexIndices>();
        /// <summary>
        /// Parallel to boxList: idcsParts[i] lists the triangles that reach into cell boxList[i].
        /// </summary>
        private List<List<Game1.TriangleVertexIndices>> idcsParts = new List<List<Game1.TriangleVertexIndices>>();
        private List<BoundingBox> boxList = new List<BoundingBox>();

        protected Vector3 wantToMove = Vector3.Zero;

        public Vector3 getWantToMove()
        {
            return wantToMove;
        }

        public void setWantToMove(Vector3 newMove)
        {
            wantToMove = newMove;
        }


        public void setEntityType(int newtype)
        {
            entityType = newtype;
        }

        public int getEntityType()
        {
            return entityType;
        }

        /// <summary>
        /// Leaves model null. initWorldEntity must run before drawing or any bounding computation.
        /// </summary>
        public WorldEntity()
        { }

        //loads the model
        public WorldEntity(Model newModel, Effect effect)
        {
            // Runs after initWorldEntity, so the type code is set last and a derived class can
            // overwrite it afterwards.
            initWorldEntity( newModel, effect);
            entityType = WorldEntity.entity_worldentity;
        }

        public void initWorldEntity(Model newModel, Effect effect)
        {
            // The effect is stored here, while drawing uses the effects attached to the model's
            // meshes.
            this.effect = effect;
            // SetModel already computes the AABB, so the calcAABB call below repeats the same
            // calculation.
            SetModel(newModel);
            // Primes the cached world matrix. UpdateAnimation reads the world field directly, so
            // without this the first animation update would use an all-zero matrix.
            getWorldMatrix();
            calcAABB();

        }

        //Axis aligned bounding box.
        public void calcAABB()
        {
            // The merge starts from an inverted empty box, so the merged AABB holds only the
            // model's vertices.
            BoundingBox completeBox = new BoundingBox(new Vector3(float.MaxValue), new Vector3(float.MinValue));
            // For each mesh, only the vertex buffer of MeshParts[0] is read, and its data is read
            // as VertexPositionNormalTexture. The element count is bytes / 32: for example, 100
            // vertices with a 32-byte stride give 100 elements.
            foreach (ModelMesh mesh in model.Meshes)
            {
                VertexBuffer vertexBuffer = mesh.MeshParts[0].VertexBuffer;
                VertexPositionNormalTexture[] meshVertices = new VertexPositionNormalTexture[vertexBuffer.VertexCount * vertexBuffer.VertexDeclaration.VertexStride / VertexPositionNormalTexture.VertexDeclaration.VertexStride];
                vertexBuffer.GetData(meshVertices);

                Vector3[] vertexPosition = new Vector3[meshVertices.Length];
                for (int i = 0; i < vertexPosition.Length; i++)
                    vertexPosition[i] = meshVertices[i].Position;


                // Merges each mesh's point box into the running box. A model with no meshes leaves
                // AABB inverted, with Min at float.MaxValue.
                completeBox = BoundingBox.CreateMerged(completeBox, BoundingBox.CreateFromPoints(vertexPosition));
            }
            AABB = completeBox;
        }

        public BoundingBox getAABB()
        {
            return AABB;
        }

        public void setTransformedAABB(BoundingBox newAABBtrans)
        {
            AABBtran = newAABBtrans;
        }

        //transformed by the scale and position.
        public BoundingBox getAABBtrans()
        {
            // Transforms only the two corners, by scale and then translation, with no rotation.
            // Example: AABB (-1,0,-1)..(1,2,1), scale 2 and position (10,0,0) give
            // (8,0,-2)..(12,4,2).
            Matrix transform = Matrix.CreateScale(GetScale().X, GetScale().Y, GetScale().Z) * Matrix.CreateTranslation(GetPosition());

            AABBtran.Min = Vector3.Transform(AABB.Min, transform);
            AABBtran.Max = Vector3.Transform(AABB.Max, transform);

            return AABBtran;
        }

        /// <summary>
        /// Replaces the model and recomputes only the AABB. The oriented box, the triangle grid and
        /// the animation data must be rebuilt by calling calcOrientedBox, initTriangles or
        /// InitAnimation again.
        /// </summary>
        public void SetModel(Model newModel)
        {
            model = newModel;
            calcAABB();
            return;
        }

        public Model getModel()
        {
            return model;
        }

        public SkinningData getSkinningData()
        {
            return skinningData;
        }

        public AnimationPlayer getAnimationPlayer()
        {
            return animationPlayer;
        }


        public Vector3 GetPosition()
        {
            return position;
        }

        //sets position methods

        public void SetPosition(float newX, float newY, float newZ)
        {
            // Setting changedPos makes the next getWorldMatrix rebuild the translation matrix.
            position.X = newX;
            position.Y = newY;
            position.Z = newZ;
            changedPos = true;
        }

        public void SetPosition(Vector3 newPosition)
        {
            position = newPosition;
            changedPos = true;
        }

        //translates the model.

        public void translate(float xDist, float yDist, float zDist)
        {
            position.X += xDist;
            position.Y += yDist;
            position.Z += zDist;
            changedPos = true;
        }

        /// <summary>
        /// Adds a relative move, which is then applied through posMat on the next getWorldMatrix.
        /// </summary>
        public void translate(Vector3 translation)
        {
            position += translation;
            changedPos = true;
        }

        //returns the rotation.
        public Vector3 GetRotation()
        {
            return rotation;
        }

        //set rotations

        public void SetRotation(float newX, float newY, float newZ)
        {
            // The rotation is wrapped before it is flagged, so rotMat is never built from an angle
            // beyond ±360 set by this path.
            rotation.X = newX;
            rotation.Y = newY;
            rotation.Z = newZ;
            capRotation();
            changedRot = true;
        }

        public void SetRotation(Vector3 newRotation)
        {
            rotation = newRotation;
            capRotation();
            changedRot = true;
        }

        /// <summary>
        /// Adds degrees to each axis and wraps them. For example, Y at 350 plus 20 gives 370, which
        /// capRotation turns into 10.
        /// </summary>
        public void rotate(float xRot, float yRot, float zRot)
        {
            rotation.X += xRot;
            rotation.Y += yRot;
            rotation.Z += zRot;
            capRotation();
            changedRot = true;
        }

        /// <summary>
        /// Unlike SetRotation, this value is not wrapped. It sets changedRot so the next rotMat
        /// includes the offset.
        /// </summary>
        public void setModelRotation(Vector3 newModelRotation)
        {
            modelRotation = newModelRotation;
            changedRot = true;
        }

        /// <summary>
        /// Sets its own flag, so only modelPosMat is rebuilt on the next getWorldMatrix.
        /// </summary>
        public void setModelTranslate(Vector3 newModelTranslate)
        {
            modelTranslation = newModelTranslate;
            changedModelPos = true;
        }



        /// <summary>
        /// Treats the 2D vector as a heading on the ground and moves the yaw (Y) 10% of the way
        /// toward it on each call. X and Z are left unchanged.
        /// </summary>
        public void SetRotation(Vector2 newRotation)
        {
            // A zero vector would give NaN when normalized, so the call returns without any
            // change.
            if (newRotation == Vector2.Zero)
            {
                return;
            }

            capRotation();
            newRotation.Normalize();


            Vector3 calcRot = rotation;

            // Target yaw is atan2(y, -x) - 90°. Example: (1,0) gives 180° - 90° = 90°, (-1,0)
            // gives -90°, and (0,1) gives 0°.
            calcRot.Y = (float)Math.Atan2(newRotation.Y, -newRotation.X) - (float)Math.Atan2(1, 0);
            calcRot.Y = MathHelper.ToDegrees(calcRot.Y);

            // Moves the target by a full turn so the lerp takes the short way. Example: current
            // 170 and target -170 differ by -340, so the target becomes 190, and the lerp gives
            // 172 rather than swinging back through 0.
            float tmpRot = calcRot.Y - rotation.Y;
            if (tmpRot > 180)
                calcRot.Y = calcRot.Y - 360;
            if (tmpRot < -180)
                calcRot.Y = calcRot.Y + 360;

            // calcRot copies rotation on X and Z, so the lerp changes only Y. The result is not
            // wrapped again until the next capRotation.
            rotation = Vector3.Lerp(rotation, calcRot, 0.1f);
            changedRot = true;
        }

        /// <summary>
        /// Each loop steps a full turn until the axis lies in [-360, 360]. For example, 725 becomes
        /// 365 and then 5. Exactly ±360 is kept as it is.
        /// </summary>
        public void capRotation()
        {
            while (rotation.X > 360)
                rotation.X = rotation.X - 360;
            while (rotation.X < -360)
                rotation.X = rotation.X + 360;

            while (rotation.Y > 360)
                rotation.Y = rotation.Y - 360;
            while (rotation.Y < -360)
                rotation.Y = rotation.Y + 360;

            while (rotation.Z > 360)
                rotation.Z = rotation.Z - 360;
            while (rotation.Z < -360)
                rotation.Z = rotation.Z + 360;
        }

        /// <summary>
        /// Returned by value, so changing the result does not change the entity; use SetScale or
        /// scale.
        /// </summary>
        public Vector3 GetScale()
        {
            return scaling;
        }

        public void SetScale(float newX, float newY, float newZ)
        {
            scaling.X = newX;
            scaling.Y = newY;
            scaling.Z = newZ;
            changedScale = true;
        }

        public void SetScale(Vector3 newScale)
        {
            scaling = newScale;
            changedScale = true;
        }

        /// <summary>
        /// Multiplies the current scale, so scale(2,2,2) applied twice gives a factor of 4.
        /// </summary>
        public void scale(float xScale, float yScale, float zScale)
        {
            scaling.X *= xScale;
            scaling.Y *= yScale;
            scaling.Z *= zScale;
            changedScale = true;
        }

        //gets the world matrix of the object
        public Matrix getWorldMatrix()
        {
            // Only the parts whose flags are set are rebuilt; the others reuse their cached
            // matrices.
            if (changedPos)
                posMat = Matrix.CreateTranslation(position);
            if (changedModelPos)
                modelPosMat = Matrix.CreateTranslation(modelTranslation);
            // Rotations are applied about X, then Z, then Y, each being the entity rotation plus
            // the model offset, converted to radians.
            if (changedRot)
                rotMat = Matrix.CreateRotationX(MathHelper.ToRadians(rotation.X + modelRotation.X))
                       * Matrix.CreateRotationZ(MathHelper.ToRadians(rotation.Z + modelRotation.Z))
                       * Matrix.CreateRotationY(MathHelper.ToRadians(rotation.Y + modelRotation.Y));
            // XNA multiplies row vectors, so the leftmost matrix acts first. Example with no
            // rotation: scale 2, model offset (0,1,0) and position (5,0,0) take vertex (1,0,0) to
            // (2,0,0), then (2,1,0), then (7,1,0). The offset is not scaled.
            if (changedScale)
                scalingMat = Matrix.CreateScale(scaling.X, scaling.Y, scaling.Z);
            //if changes have been made, update the world, otherwise return world.
            if (changedPos || changedRot || changedScale || changedModelPos)
                world = scalingMat * modelPosMat * rotMat * posMat;

            // All flags are cleared together, so a second call with no changes returns the cached
            // world unchanged.
            changedScale = changedRot = changedPos = changedModelPos = false;
            return world;
        }

        //sets the world matrix.
        public void setWorldMatrix(Matrix newWorld)
        {
            // Replaces the cached world but leaves the flags cleared, so getWorldMatrix returns
            // this matrix until a setter marks a change.
            world = newWorld;
            return;
        }

        public float getAlpha()
        {
            return alpha;
        }

        public void setAlpha(float newAlpha)
        {
            alpha = newAlpha;
        }

        public Vector3 getDiffuse()
        {
            return diffuse;
        }

        public void setDiffuse(Vector3 newDiff)
        {
            diffuse = newDiff;
        }

        public Vector3 getVelocity()
        {
            return velocity;
        }

        public void setVelocity(Vector3 newVel)
        {
            velocity = newVel;
        }

        public void increaseVelocity(float xVel, float yVel, float zVel)
        {
            velocity.X += xVel;
            velocity.Y += yVel;
            velocity.Z += zVel;
        }

        //method for drawing with the entity's own world matrix.
        public void DrawModel(Matrix view, Matrix projection, TimeSpan time)
        {
            // Draws with the entity's own transform by passing the freshly rebuilt world matrix to
            // the general overload.
            DrawModel(view, projection, time, getWorldMatrix()); 
        }

        //draw with a transform.
        public void DrawModel(Matrix view, Matrix projection, TimeSpan time, Matrix transform)
        {
            // The transform becomes the cached world, so later UpdateAnimation calls, and
            // getWorldMatrix calls with no flags set, use it.
            setWorldMatrix(transform);
            if (!isAnimated)
            {
                foreach (ModelMesh mesh in model.Meshes)
                {
                    // The foreach casts each mesh effect to BasicEffect, so a mesh with any other
                    // effect type throws InvalidCastException here.
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.EnableDefaultLighting();
                        effect.World = world;
                        effect.View = view;
                        effect.Projection = projection;
                        effect.Alpha = alpha;
                        effect.DiffuseColor = diffuse;
                    }

                    mesh.Draw();
                }
            }
            else
            {
                // The animated path sets no world parameter. The world matrix reaches the bones
                // through the skin transforms that UpdateAnimation computed.
                DrawAnimation(view, projection);
            }

        }

        //draws the animation.
        public void DrawAnimation(Matrix view, Matrix projection)
        {
            // Needs InitAnimation to have run, since animationPlayer is created there.
            Matrix[] bones = animationPlayer.GetSkinTransforms();

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // Each mesh effect must expose parameters named Bones, View, Projection, Alpha
                    // and Material. The diffuse colour is passed as Material.
                    effect.Parameters["Bones"].SetValue(bones);
                    effect.Parameters["View"].SetValue(view);
                    effect.Parameters["Projection"].SetValue(projection);
                    effect.Parameters["Alpha"].SetValue(alpha);
                    effect.Parameters["Material"].SetValue(diffuse);
                }

                mesh.Draw();
            }
        }

        //methods for updating the animation + setting it up.

        public void UpdateAnimation(TimeSpan time, bool relativeTime)
        {
            // Does nothing for a static model. It passes the cached world field, not
            // getWorldMatrix, so a transform change becomes part of the skin transforms only after
            // the world has been rebuilt by getWorldMatrix or DrawModel.
            if (isAnimated)
                animationPlayer.Update(time, relativeTime, world);
        }

        public void InitAnimation(string startClip)
        {
            // Switches DrawModel to the skinned path from now on.
            this.isAnimated = true;
            // The model's Tag must hold SkinningData; any other Tag throws the exception below.
            skinningData = model.Tag as SkinningData;
            if (skinningData == null)
                throw new InvalidOperationException("model has no skinning data tag");

            animationPlayer = new AnimationPlayer(skinningData);
            // The clip is looked up by name in the skinning data's clip table.
            AnimationClip clip = skinningData.AnimationClips[startClip];
            animationPlayer.StartClip(clip);
        }

        public void setAnimation(string startClip)
        {
           
            // Needs InitAnimation to have run first, because skinningData and animationPlayer are
            // set there.
            AnimationClip clip = skinningData.AnimationClips[startClip];
            animationPlayer.StartClip(clip);
            // A zero-time update computes the new clip's first pose straight away, so a draw
            // before the next UpdateAnimation does not show the old clip's bones.
            animationPlayer.Update(TimeSpan.Zero, false, world);

        }

        public Matrix getBoneTransform(string bone)
        {
            // Returns the bone's world transform from the last player update, which already
            // includes the world matrix passed to that update.
            int boneIndex = skinningData.BoneIndices[bone];
            return animationPlayer.GetWorldTransforms()[boneIndex];
        }

        public void moveBone(string boneName, Matrix transform, bool multiply)
        {
            // Works on a private copy of the local bone transforms, sized to the bind pose, so the
            // edit is not written into the array returned by GetBoneTransforms.
            Matrix[] worldtransforms = new Matrix[skinningData.BindPose.Count];
            animationPlayer.GetBoneTransforms().CopyTo(worldtransforms, 0);

            int boneIndex = skinningData.BoneIndices[boneName];

            // With multiply set, the new transform acts before the bone's current transform under
            // the row-vector convention, which means in the bone's local frame. Otherwise it
            // replaces that transform.
            if (multiply)
                worldtransforms[boneIndex] = transform * worldtransforms[boneIndex];
            else
                worldtransforms[boneIndex] = transform;

            // World transforms are rebuilt from the edited copy and then the skin transforms from
            // those, so a draw right after this call shows the change.
            animationPlayer.UpdateWorldTransforms(world, worldtransforms);
            animationPlayer.UpdateSkinTransforms();
        }

        /// <summary>
        /// Volume comes from distance on the ground (X and Z only), pan from the entity's side of
        /// the camera, and pitch is always 0.
        /// </summary>
        public void playSound(int index, Vector3 camPos, Vector3 camLookAt, GameTime time)
        {
            float deltaX = camPos.X - position.X;
            float deltaZ = camPos.Z - position.Z;

            if (deltaX < 0)
                deltaX *= -1;

            if (deltaZ < 0)
                deltaZ *= -1;

            // Example: deltas of 15 and 20 give a distance of 25. With a range of 100, the volume
            // is 1 - 25/100 = 0.75. At or beyond the range, the volume stays 0.
            float distance = (float)Math.Sqrt(deltaX * deltaX + deltaZ * deltaZ);

            float currentVol = 0.0f;

            // Distance 0 gives full volume before the division, so a sound with range 0 at the
            // camera gets 1 instead of 0/0.
            if (distance == 0)
                currentVol = 1.0f;
            else if (distance < sounds[index].getRange())
                currentVol = 1 - (distance / sounds[index].getRange());


            float currentPitch = 0.0f;
            float currentPan = 0.0f;

            

            Vector2 cameraVector;
 
            // Camera facing and the direction to the entity, both projected onto the XZ plane.
            cameraVector.X = camLookAt.X - camPos.X;
            cameraVector.Y = camLookAt.Z - camPos.Z;

            Vector2 posVec;

            posVec.X = position.X - camPos.X;
            posVec.Y = position.Z - camPos.Z;

            // If the entity is at the camera's ground position, posVec is zero, normalizing gives
            // NaN, zPos is NaN, neither pan branch runs, and pan stays 0.
            cameraVector = Vector2.Normalize(cameraVector);
            posVec = Vector2.Normalize(posVec);

            // The dot product of the two unit vectors is the cosine of the angle between the
            // facing and the entity.
            double result = Vector2.Dot(cameraVector, posVec);
            result = Math.Acos(result); //angle to front of cam
            result = MathHelper.ToDegrees((float)result); //convert to degrees.

            // The sign of this 2D cross product tells on which side of the facing line the entity
            // lies.
            float zPos = cameraVector.X * posVec.Y - cameraVector.Y * posVec.X; //cross product

            // Maps angle a to 1 - |a - 90| / 90: 0° (in front) gives 0, 90° (to the side) gives 1,
            // and 180° (behind) gives 0 again. Example: 45° gives 0.5.
            result -= 90;
            if (result < 0)
            {
                result *= -1;
            }

            result = 90 - result;

            result = result / 90;

            // The sign picks the side. A zPos of exactly 0, straight ahead or behind, leaves pan
            // at 0.
            if (zPos < 0) //left
            {
                currentPan = -1 * (float)result;
            }

            if (zPos > 0) //right
            {
                currentPan = 1 * (float)result;
            }

            // The index must be valid in sounds; the List indexer throws
            // ArgumentOutOfRangeException otherwise.
            sounds[index].playSound(currentVol, currentPitch, currentPan, time);
        }

        public void addSound(Sound newSound)
        {
            sounds.Add(newSound);
        }

        public Sound getSound(int index)
        {
            return sounds[index];
        }


        //distance from cam.
        public void calcDistanceToCamera(Vector3 camPos)
        {
            // Full 3D distance, stored for getDistanceToCam, which returns the last stored value
            // and 0 before any call.
            float deltaX = GetPosition().X - camPos.X;
            float deltaY = GetPosition().Y - camPos.Y;
            float deltaZ = GetPosition().Z - camPos.Z;
            distanceToCam = (float)(Math.Sqrt(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ));
        }

        public float getDistanceToCam()
        {
            return distanceToCam;
        }


        //calculates the oriented box.
        public void calcOrientedBox()
        {
            // A null model is skipped, leaving oBox as it was.
            if (model == null) return;
            // The default box is (0,0,0)..(0,0,0), so the merged box always contains the
            // model-space origin. For example, a mesh spanning x 2..4 gives a box spanning x 0..4.
            BoundingBox completeBox = new BoundingBox();
            Matrix[] bones = new Matrix[model.Bones.Count];
            // Absolute bone transforms place each mesh's corners in the model's common space.
            model.CopyAbsoluteBoneTransformsTo(bones);
            foreach (ModelMesh mesh in model.Meshes)
            {
                VertexBuffer vertexBuffer = mesh.MeshParts[0].VertexBuffer;
                // The buffer is read as raw floats, and the first three floats of each vertex are
                // taken as its position. With a 32-byte stride, the loop steps 8 floats per
                // vertex.
                int sizeInBytes = vertexBuffer.VertexCount * vertexBuffer.VertexDeclaration.VertexStride;
                float[] data = new float[sizeInBytes / 4];
                vertexBuffer.GetData(data);
                Vector3 boxMin = new Vector3(data[0], data[1], data[2]);
                Vector3 boxMax = boxMin;
                for (int i = 0; i < sizeInBytes / 4; i += vertexBuffer.VertexDeclaration.VertexStride / 4)
                {
                    Vector3 vtc = new Vector3(data[i], data[i + 1], data[i + 2]);
                    boxMin = Vector3.Min(boxMin, vtc);
                    boxMax = Vector3.Max(boxMax, vtc);
                }
                // Only the two corner points are transformed by the mesh's parent bone, not all
                // eight corners.
                boxMin = Vector3.Transform(boxMin, bones[mesh.ParentBone.Index]);
                boxMax = Vector3.Transform(boxMax, bones[mesh.ParentBone.Index]);
                completeBox.Min = Vector3.Min(completeBox.Min, boxMin);
                completeBox.Max = Vector3.Max(completeBox.Max, boxMax);
            }

            // The box takes the model-space extent, and its transform comes from the world matrix.
            oBox = new OrientedBoundingBox(completeBox.Min, completeBox.Max);
            updateBoxTransform();
        }

        public void updateBoxTransform()
        {
            // The oriented box follows the entity only when this is called; after a move it holds
            // the old world matrix until the next call.
            oBox.Transforms = getWorldMatrix();
        }

        /// <summary>
        /// Only stores the drawing settings; nothing is drawn until drawBoundingBox() is called.
        /// </summary>
        public void drawBoundingBox(BasicEffect effect, GraphicsDevice device, Color lineColour)
        {
            bbeffect = effect;
            bbdevice = device;
            bblineColour = lineColour;
        }

        public void drawBoundingBox()
        {
            // Needs calcOrientedBox and the three-argument overload to have run first. The box's
            // model-space extent is drawn with the current world matrix.
            drawBox(bbeffect, bbdevice, bblineColour, new BoundingBox(oBox.Min, oBox.Max), getWorldMatrix());
        }

        public static void drawBox(BasicEffect effect, GraphicsDevice device, Color lineColour, BoundingBox bounds, Matrix transform)
        {
            // BoundingBox.GetCorners gives corners 0 to 3 on the Max.Z face and 4 to 7 on the
            // Min.Z face, running around each face.
            Vector3[] corners = bounds.GetCorners();
            VertexPositionColor[] primitiveList = new VertexPositionColor[8];

            // Swapping corners 0/1 and 4/5 makes each face's vertices pair up as 0-1, 0-2, 1-3 and
            // 2-3, which are that face's four edges.
            primitiveList[0] = new VertexPositionColor(corners[1], lineColour);
            primitiveList[1] = new VertexPositionColor(corners[0], lineColour);
            primitiveList[2] = new VertexPositionColor(corners[2], lineColour);
            primitiveList[3] = new VertexPositionColor(corners[3], lineColour);
            primitiveList[4] = new VertexPositionColor(corners[5], lineColour);
            primitiveList[5] = new VertexPositionColor(corners[4], lineColour);
            primitiveList[6] = new VertexPositionColor(corners[6], lineColour);
            primitiveList[7] = new VertexPositionColor(corners[7], lineColour);


            // 12 edges of 2 indices each: 4 on each face, then 4 joining vertex k to vertex k+4
            // across the faces.
            short[] linelistIndices = new short[] { 
                0, 1, 
                0, 2, 
                1, 3, 
                2, 3, 
                4, 5, 
                4, 6, 
                5, 7, 
                6, 7, 
                0, 4, 
                1, 5, 
                2, 6, 
                3, 7 };

            // Only World is set here; the caller's effect must already carry View and Projection.
            effect.World = transform;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.LineList, primitiveList, 0, 8, linelistIndices, 0, 12);
            }
        }

        /// <summary>
        /// Null until calcOrientedBox has run.
        /// </summary>
        public OrientedBoundingBox getOrientedBox()
        {
            return oBox;
        }



        public void setTexture(Texture2D newTex)
        {
            texture = newTex;
        }



        //initialises the triangles and splits them over a grid of boxes.
        public void initTriangles()
        {
            //set the vertices and triangles
            Game1.ExtractData(model, vtcs, idcs, true);

            for (int i = 0; i < vtcs.Count; i++)
            {
                // Vertices are baked into world space with the matrix of this moment. Moving the
                // entity afterwards does not move its collision triangles unless this method runs
                // again.
                vtcs[i] = Vector3.Transform(vtcs[i], getWorldMatrix());
            }

            // The grid spans the world-space vertices, rotation included. AABB stays in model
            // space for getAABBtrans.
            BoundingBox bounds = BoundingBox.CreateFromPoints(vtcs);

            //generate bounding boxes

            int numBoxes = 20;

            // The grid divides X and Z into 20 steps, and every cell spans the full Y height.
            // Example: X from -50 to 50 gives cells 5 wide, and cell x=3 covers -35..-30.
            float spanX = bounds.Max.X - bounds.Min.X;
            float spanZ = bounds.Max.Z - bounds.Min.Z;

            float xSize = spanX / numBoxes;
            float zSize = spanZ / numBoxes;

            // boxList and idcsParts are only appended to here, so each call adds another 400 cells
            // after any existing ones.
            for (int x = 0; x < numBoxes; x++)
            {
                for (int z = 0; z < numBoxes; z++)
                {
                    BoundingBox newBox = new BoundingBox(bounds.Min + new Vector3(x * xSize, 0, z * zSize), bounds.Min + new Vector3((x + 1) * xSize, bounds.Max.Y - bounds.Min.Y, (z + 1) * zSize));
                    boxList.Add(newBox);
                }
            }

            for (int i = 0; i < boxList.Count; i++)
            {
                BoundingBox currentBounds = boxList[i];
                List<Game1.TriangleVertexIndices> toAdd = new List<Game1.TriangleVertexIndices>(0);

                // A triangle is put in a cell when, on every axis, its vertices' range meets the
                // cell's range, so a triangle spanning several cells is stored in each of them.
                for (int j = 0; j < idcs.Count; j++)
                {
                    // Each axis test checks that some vertex is at or below the cell's max and
                    // some vertex is at or above its min, meaning the triangle's range overlaps
                    // the cell's range.
                    if ((vtcs[idcs[j].I0].X <= currentBounds.Max.X || vtcs[idcs[j].I1].X <= currentBounds.Max.X || vtcs[idcs[j].I2].X <= currentBounds.Max.X)
                        && (vtcs[idcs[j].I0].X >= currentBounds.Min.X || vtcs[idcs[j].I1].X >= currentBounds.Min.X || vtcs[idcs[j].I2].X >= currentBounds.Min.X))
                        if ((vtcs[idcs[j].I0].Y <= currentBounds.Max.Y || vtcs[idcs[j].I1].Y <= currentBounds.Max.Y || vtcs[idcs[j].I2].Y <= currentBounds.Max.Y)
                        && (vtcs[idcs[j].I0].Y >= currentBounds.Min.Y || vtcs[idcs[j].I1].Y >= currentBounds.Min.Y || vtcs[idcs[j].I2].Y >= currentBounds.Min.Y))
                            if ((vtcs[idcs[j].I0].Z <= currentBounds.Max.Z || vtcs[idcs[j].I1].Z <= currentBounds.Max.Z || vtcs[idcs[j].I2].Z <= currentBounds.Max.Z)
                            && (vtcs[idcs[j].I0].Z >= currentBounds.Min.Z || vtcs[idcs[j].I1].Z >= currentBounds.Min.Z || vtcs[idcs[j].I2].Z >= currentBounds.Min.Z))
                                toAdd.Add(idcs[j]);
                }

                // Added even when empty, so idcsParts[i] always pairs with boxList[i].
                idcsParts.Add(toAdd);
            }



        }

        //checks if any of the boxes of the entity are colliding with a bounding volume.
        public bool checkTriangleCollision(BoundingBox box)
        {
            // Centre and half size are worked out once per query. Example: Min (0,0,0) and Max
            // (2,4,6) give centre (1,2,3) and half size (1,2,3).
            Vector3 diff = box.Max - box.Min;
            Vector3 center = box.Min + 0.5f * diff;
            Vector3 halfSize = diff / 2;

            // Before initTriangles, idcsParts is empty and the result is false. The query box must
            // be in world space, like vtcs.
            for (int i = 0; i < idcsParts.Count; i++)
            {
                // Cells the box does not touch are skipped. The first triangle that overlaps ends
                // the search with true.
                if (boxList[i].Intersects(box))
                {
                    if (checkVtcs(box, center, halfSize, vtcs, idcsParts[i]))
                        return true;
                }
            }

            return false;
        }

        //checks each triangle in one box of the entity.
        private bool checkVtcs(BoundingBox box, Vector3 boxCenter, Vector3 boxhalfsize, List<Vector3> vtcs, List<Game1.TriangleVertexIndices> idcs)
        {
            // The parameters hide the fields of the same names, so only the cell's triangle list
            // is scanned.
            for (int i = 0; i < idcs.Count; i++)
            {
                Vector3[] currentTri = { vtcs[idcs[i].I0], vtcs[idcs[i].I1], vtcs[idcs[i].I2], };



                // A cheap per-axis range check that skips the exact test for triangles lying
                // wholly outside the box on any axis.
                if ((currentTri[0].X >= box.Min.X || currentTri[1].X >= box.Min.X || currentTri[2].X >= box.Min.X)
                && (currentTri[0].Y >= box.Min.Y || currentTri[1].Y >= box.Min.Y || currentTri[2].Y >= box.Min.Y)
                && (currentTri[0].Z >= box.Min.Z || currentTri[1].Z >= box.Min.Z || currentTri[2].Z >= box.Min.Z)
                && (currentTri[0].X <= box.Max.X || currentTri[1].X <= box.Max.X || currentTri[2].X <= box.Max.X)
                && (currentTri[0].Y <= box.Max.Y || currentTri[1].Y <= box.Max.Y || currentTri[2].Y <= box.Max.Y)
                && (currentTri[0].Z <= box.Max.Z || currentTri[1].Z <= box.Max.Z || currentTri[2].Z <= box.Max.Z))
                    if (triBoxOverlap(boxCenter, boxhalfsize, currentTri) > 0)
                        return true;



            }
            return false;
        }

        //tests if a triangle overlaps with a bounding volume.
        public int triBoxOverlap(Vector3 boxcenter, Vector3 boxhalfsize, Vector3[] triverts)
        {
            // Separating-axis test between a triangle and a box whose edges follow the axes. It
            // returns 0 as soon as a separating axis is found and 1 if none is. It tests nine
            // cross products of box axes with triangle edges, the three box axes, and the
            // triangle's plane.
            Vector3 v0, v1, v2; //triangle verices translated so box is in centre of coord origin
            Vector3 e0, e1, e2;  //edges
            float fex, fey, fez;  //abs edge values
            Vector3 n; //plane normal
            float d1, d2, r, min, max; //projection

            // translate vertices
            v0 = triverts[0] - boxcenter;
            // With the box centre moved to the origin, the box spans -half..+half on each axis, so
            // every test compares against a radius centred on 0.
            v1 = triverts[1] - boxcenter;
            v2 = triverts[2] - boxcenter;

            // compute triangle edges
            e0 = v1 - v0;
            // Each edge runs from one vertex to the next, so along an axis that crosses with it,
            // its two end vertices project to the same value.
            e1 = v2 - v1;
            e2 = v0 - v2;

            // test cross products of box axes with e0
            // x axis

            fex = e0.X>0 ? e0.X : -e0.X;
            fey = e0.Y > 0 ? e0.Y : -e0.Y;
            fez = e0.Z > 0 ? e0.Z : -e0.Z;

            // For the axis crossing X with e0, v0 and v1 project alike, so v0 and v2 give the
            // triangle's full range. r is the box's projected radius: with e0 = (0,1,0) and half
            // size (1,1,1), r = 0·1 + 1·1 = 1.
            d1 = e0.Z * v0.Y - e0.Y * v0.Z;
            d2 = e0.Z * v2.Y - e0.Y * v2.Z;

            if (d1 < d2)
            {
                min = d1;
                max = d2;
            }
            else
            {
                min = d2;
                max = d1;
            }

            r = fez * boxhalfsize.Y + fey * boxhalfsize.Z;

            // If the ranges [min, max] and [-r, r] do not touch, this axis separates the two
            // shapes.
            if (min > r || max < -r)
                return 0;

            //y axis
            d1 = -e0.Z * v0.X + e0.X * v0.Z;
            // Same pattern for the axis crossing Y with e0, with the box radius taken from the X
            // and Z halves.
            d2 = -e0.Z * v2.X + e0.X * v2.Z;
            if (d1 < d2)
            {
                min = d1;
                max = d2;
            }
            else
            {
                min = d2;
                max = d1;
            }

            r = fez * boxhalfsize.X + fex * boxhalfsize.Z;

            if (min > r || max < -r)
                return 0;

            //z axis
            d1 = e0.Y * v1.X - e0.X * v1.Y;
            // For the Z-axis cross product with e0, v1 and v2 are used; v0 projects to the same
            // value as v1.
            d2 = e0.Y * v2.X - e0.X * v2.Y;

            if (d2 < d1)
            {
                min = d2;
                max = d1;
            }
            else
            {
                min = d1;
                max = d2;
            }

            r = fey * boxhalfsize.X + fex * boxhalfsize.Y;

            if (min > r || max < -r)
                return 0;

            //test cross products of box axes with e1
            //x axis
            fex = e1.X > 0 ? e1.X : -e1.X;
            fey = e1.Y > 0 ? e1.Y : -e1.Y;
            fez = e1.Z > 0 ? e1.Z : -e1.Z;

            d1 = e1.Z * v0.Y - e1.Y * v0.Z;
            d2 = e1.Z * v2.Y - e1.Y * v2.Z;

            if (d1 < d2)
            {
                min = d1;
                max = d2;
            }
            else
            {
                min = d2;
                max = d1;
            }

            r = fez * boxhalfsize.Y + fey * boxhalfsize.Z;

            if (min > r || max < -r)
                return 0;

            //y axis
            d1 = -e1.Z * v0.X + e1.X * v0.Z;
            d2 = -e1.Z * v2.X + e1.X * v2.Z;

            if (d1 < d2)
            {
                min = d1;
                max = d2;
            }
            else
            {
                min = d2;
                max = d1;
            }

            r = fez * boxhalfsize.X + fex * boxhalfsize.Z;

            if (min > r || max < -r)
                return 0;

            //z axis
            d1 = e1.Y * v0.X - e1.X * v0.Y;
            d2 = e1.Y * v1.X - e1.X * v1.Y;

            if (d1 < d2)
            {
                min = d1;
                max = d2;
            }
            else
            {
                min = d2;
                max = d1;
            }

            r = fey * boxhalfsize.X + fex * boxhalfsize.Y;

            if (min > r || max < -r)
                return 0;

            //test cross products of box axes with e2
            //x axis
            fex = e2.X > 0 ? e2.X : -e2.X;
            fey = e2.Y > 0 ? e2.Y : -e2.Y;
            fez = e2.Z > 0 ? e2.Z : -e2.Z;

            d1 = e2.Z * v0.Y - e2.Y * v0.Z;
            d2 = e2.Z * v1.Y - e2.Y * v1.Z;

            if (d1 < d2)
            {
                min = d1;
                max = d2;
            }
            else
            {
                min = d2;
                max = d1;
            }

            r = fez * boxhalfsize.Y + fey * boxhalfsize.Z;

            if (min > r || max < -r)
                return 0;

            //y axis
            d1 = -e2.Z * v0.X + e2.X * v0.Z;
            d2 = -e2.Z * v1.X + e2.X * v1.Z;

            if (d1 < d2)
            {
                min = d1;
                max = d2;
            }
            else
            {
                min = d2;
                max = d1;
            }

            r = fez * boxhalfsize.X + fex * boxhalfsize.Z;

            if (min > r || max < -r)
                return 0;

            //z axis
            d1 = e2.Y * v1.X - e2.X * v1.Y;
            d2 = e2.Y * v2.X - e2.X * v2.Y;

            if (d2 < d1)
            {
                min = d2;
                max = d1;
            }
            else
            {
                min = d1;
                max = d2;
            }

            r = fey * boxhalfsize.X + fex * boxhalfsize.Y;

            if (min > r || max < -r)
                return 0;

            //test in X
            min = max = v0.X;

            // Tests the box's own X axis: the triangle's X range against [-half.X, half.X].
            // Example: X values 3, 4 and 5 with half 2 give min 3 > 2, so they are separated.
            if (v1.X < min)
            {
                min = v1.X;
            }
            if (v1.X > max)
            {
                max = v1.X;
            }

            if (v2.X < min)
            {
                min = v2.X;
            }
            if (v2.X > max)
            {
                max = v2.X;
            }

            if (min > boxhalfsize.X || max < -boxhalfsize.X)
                return 0;


            //test in Y
            min = max = v0.Y;

            if (v1.Y < min)
            {
                min = v1.Y;
            }
            if (v1.Y > max)
            {
                max = v1.Y;
            }

            if (v2.Y < min)
            {
                min = v2.Y;
            }
            if (v2.Y > max)
            {
                max = v2.Y;
            }

            if (min > boxhalfsize.Y || max < -boxhalfsize.Y)
                return 0;

            //test in Z
            min = max = v0.Z;

            if (v1.Z < min)
            {
                min = v1.Z;
            }
            if (v1.Z > max)
            {
                max = v1.Z;
            }

            if (v2.Z < min)
            {
                min = v2.Z;
            }
            if (v2.Z > max)
            {
                max = v2.Z;
            }

            if (min > boxhalfsize.Z || max < -boxhalfsize.Z)
                return 0;

            //test if box intersects plane of triangle
            //triangle plane normal

            n = Vector3.Cross(e0, e1);

            // Builds, per axis, the box corner offsets lowest and highest along the normal n.
            Vector3 vmin = Vector3.Zero;
            Vector3 vmax = Vector3.Zero;
            for (int i = 0; i <= 3; i++)
            {
                float v;

                // A zero normal component takes the else branch, which only swaps the extremes on
                // that axis and adds nothing to either dot product.
                if (i == 0)
                {
                    v = v0.X;
                    if (n.X > 0)
                    {
                        vmin.X = -boxhalfsize.X - v;
                        vmax.X = boxhalfsize.X - v;
                    }
                    else
                    {
                        vmin.X = boxhalfsize.X - v;
                        vmax.X = -boxhalfsize.X - v;
                    }
                }
                if (i == 1)
                {
                    v = v0.Y;
                    if (n.Y > 0)
                    {
                        vmin.Y = -boxhalfsize.Y - v;
                        vmax.Y = boxhalfsize.Y - v;
                    }
                    else
                    {
                        vmin.Y = boxhalfsize.Y - v;
                        vmax.Y = -boxhalfsize.Y - v;
                    }
                }
                if (i == 2)
                {
                    v = v0.Z;
                    if (n.Z > 0)
                    {
                        vmin.Z = -boxhalfsize.Z - v;
                        vmax.Z = boxhalfsize.Z - v;
                    }
                    else
                    {
                        vmin.Z = boxhalfsize.Z - v;
                        vmax.Z = -boxhalfsize.Z - v;
                    }
                }
            }

            // vmin and vmax are the box corners nearest and farthest along n, already measured
            // from v0: the box meets the plane only when they lie on its two sides.
            if (Vector3.Dot(n, vmin) > 0)
                return 0;
            // A zero dot product here means the plane touches the box's extreme corner, and that
            // counts as an overlap.
            if (Vector3.Dot(n, vmax) >= 0)
                return 1;

            return 0;
        }
    }
   
    
}
