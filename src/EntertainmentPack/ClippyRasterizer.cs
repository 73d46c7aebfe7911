/*
 * Decodes the Clippy mesh format and rasterizes an orthographic view along Z into a size×size RGBA
 * byte array, with rows running from top to bottom. Pixels are drawn at double resolution with a
 * depth test that keeps the largest Z. Each pixel takes its colour from per-vertex lighting set by
 * the normals, and each 2×2 block is then averaged for antialiasing. ComputerRules holds fixed
 * distances and plain predicates for gating.
 */
using System;
using System.IO;

namespace EntertainmentPack
{
    public static class ClippyRasterizer
    {
        public static byte[] Render(byte[] mesh, int size = 256)
        {
            // Limits the internal buffer to at most 1024×1024 pixels.
            if (size < 32 || size > 512) throw new ArgumentOutOfRangeException(nameof(size));
            using (BinaryReader r = new BinaryReader(new MemoryStream(mesh, false)))
            {
                if (new string(r.ReadChars(4)) != "CLP1") throw new InvalidDataException("Invalid Clippy mesh");
                int materials = r.ReadInt32(); if (materials < 1 || materials > 16) throw new InvalidDataException("Invalid Clippy materials");
                Group[] groups = new Group[materials]; float minX = float.PositiveInfinity, minY = minX, maxX = float.NegativeInfinity, maxY = maxX;
                for (int m = 0; m < materials; m++)
                {
                    groups[m] = new Group(r);
                    foreach (Vertex vertex in groups[m].Vertices)
                    {
                        // Rejects NaN and infinite coordinates so the bounds and the scale stay
                        // finite.
                        if (float.IsNaN(vertex.X) || float.IsInfinity(vertex.X) || float.IsNaN(vertex.Y) || float.IsInfinity(vertex.Y) || float.IsNaN(vertex.Z) || float.IsInfinity(vertex.Z)) throw new InvalidDataException("Invalid Clippy vertex");
                        minX = Math.Min(minX, vertex.X); maxX = Math.Max(maxX, vertex.X); minY = Math.Min(minY, vertex.Y); maxY = Math.Max(maxY, vertex.Y);
                    }
                }
                // A flat or single-point mesh would give a zero extent and a division by zero in
                // the scale below.
                if (maxX <= minX || maxY <= minY) throw new InvalidDataException("Empty Clippy bounds");
                int resolution = size * 2;
                byte[] pixels = new byte[resolution * resolution * 4];
                float[] depth = new float[resolution * resolution];
                for (int index = 0; index < depth.Length; index++) depth[index] = float.NegativeInfinity;
                // Fits the larger of the X and Y extents to 86% of the canvas. For example, size
                // 128 gives a resolution of 256, and an extent of 2 units gives 110.08 pixels per
                // unit.
                float scale = .86f * resolution / Math.Max(maxX - minX, maxY - minY), centerX = (minX + maxX) * .5f, centerY = (minY + maxY) * .5f;
                foreach (Group group in groups)
                    for (int index = 0; index < group.Vertices.Length; index += 3)
                    {
                        Vertex a = group.Vertices[index], b = group.Vertices[index + 1], c = group.Vertices[index + 2];
                        // Both axes subtract from the centre, so a larger X lands further left and
                        // a larger Y lands on a higher, smaller-index row.
                        float ax = resolution * .5f - (a.X - centerX) * scale, ay = resolution * .5f - (a.Y - centerY) * scale;
                        float bx = resolution * .5f - (b.X - centerX) * scale, by = resolution * .5f - (b.Y - centerY) * scale;
                        float cx = resolution * .5f - (c.X - centerX) * scale, cy = resolution * .5f - (c.Y - centerY) * scale;
                        // The area is twice the signed triangle area. Dividing the weights by it
                        // makes either winding work, and near-zero areas are skipped to avoid
                        // dividing by almost nothing.
                        float area = (by - cy) * (ax - cx) + (cx - bx) * (ay - cy); if (Math.Abs(area) < .00001f) continue;
                        // The triangle's bounding box is clamped to the canvas so that triangles
                        // partly off-screen are clipped.
                        int left = Math.Max(0, (int)Math.Floor(Math.Min(ax, Math.Min(bx, cx)))), right = Math.Min(resolution - 1, (int)Math.Ceiling(Math.Max(ax, Math.Max(bx, cx))));
                        int top = Math.Max(0, (int)Math.Floor(Math.Min(ay, Math.Min(by, cy)))), bottom = Math.Min(resolution - 1, (int)Math.Ceiling(Math.Max(ay, Math.Max(by, cy))));
                        for (int y = top; y <= bottom; y++) for (int x = left; x <= right; x++)
                        {
                            float px = x + .5f, py = y + .5f;
                            float weightA = ((by - cy) * (px - cx) + (cx - bx) * (py - cy)) / area;
                            float weightB = ((cy - ay) * (px - cx) + (ax - cx) * (py - cy)) / area, weightC = 1 - weightA - weightB;
                            // Each pixel is sampled at its centre and counted as inside only when
                            // all three barycentric weights are non-negative.
                            if (weightA < 0 || weightB < 0 || weightC < 0) continue;
                            int pixel = x + y * resolution; float z = a.Z * weightA + b.Z * weightB + c.Z * weightC;
                            // The larger Z wins, starting from negative infinity. On equal depth
                            // the triangle drawn first is kept.
                            if (z <= depth[pixel]) continue; depth[pixel] = z;
                            float shade = a.Shade * weightA + b.Shade * weightB + c.Shade * weightC;
                            // Groups whose colour sums to zero get no highlight, so black parts
                            // stay black.
                            float specular = group.R + group.G + group.B > 0 ? a.Specular * weightA + b.Specular * weightB + c.Specular * weightC : 0;
                            int offset = pixel * 4; pixels[offset] = Channel(group.R * shade + specular); pixels[offset + 1] = Channel(group.G * shade + specular); pixels[offset + 2] = Channel(group.B * shade + specular); pixels[offset + 3] = 255;
                        }
                    }
                byte[] output = new byte[size * size * 4];
                for (int y = 0; y < size; y++) for (int x = 0; x < size; x++)
                {
                    // Colour is averaged over covered subsamples only, while alpha records
                    // coverage. For example, 3 of 4 covered gives alpha 3×255/4 = 191.
                    int red = 0, green = 0, blue = 0, alpha = 0;
                    for (int sy = 0; sy < 2; sy++) for (int sx = 0; sx < 2; sx++)
                    {
                        int source = (x * 2 + sx + (y * 2 + sy) * resolution) * 4;
                        if (pixels[source + 3] == 0) continue;
                        red += pixels[source]; green += pixels[source + 1]; blue += pixels[source + 2]; alpha++;
                    }
                    // Blocks with no coverage stay all zero, which means fully transparent.
                    if (alpha == 0) continue;
                    int offset = (x + y * size) * 4; output[offset] = (byte)(red / alpha); output[offset + 1] = (byte)(green / alpha); output[offset + 2] = (byte)(blue / alpha); output[offset + 3] = (byte)(alpha * 255 / 4);
                }
                return output;
            }
        }
        /// <summary>
        /// Clamps to the range 0..1 before scaling, and the cast truncates, so 0.5 becomes 127.
        /// </summary>
        private static byte Channel(float value) { return (byte)(Math.Max(0, Math.Min(1, value)) * 255); }
        private readonly struct Vertex
        {
            internal readonly float X, Y, Z, Shade, Specular;
            internal Vertex(BinaryReader reader)
            {
                X = reader.ReadSingle(); Y = reader.ReadSingle(); Z = reader.ReadSingle(); float normalX = reader.ReadSingle(), normalY = reader.ReadSingle(), normalZ = reader.ReadSingle();
                float length = (float)Math.Sqrt(normalX * normalX + normalY * normalY + normalZ * normalZ);
                if (length > .00001f) { normalX /= length; normalY /= length; normalZ /= length; }
                // The shade is an ambient 0.45 plus two clamped diffuse terms against fixed
                // directions, weighted 0.40 and 0.15. A zero-length normal is left unnormalised
                // and gets only the ambient value.
                Shade = .45f + .40f * Math.Max(0, -.35f * normalX + .55f * normalY + .76f * normalZ) + .15f * Math.Max(0, .6f * normalX - .2f * normalY + .77f * normalZ);
                // A narrow highlight, at most 0.35, that is strongest where the normal points
                // straight along +Z.
                Specular = (float)Math.Pow(Math.Max(0, normalZ), 28) * .35f;
            }
        }
        private sealed class Group
        {
            internal readonly float R, G, B; internal readonly Vertex[] Vertices;
            internal Group(BinaryReader reader)
            {
                R = reader.ReadSingle(); G = reader.ReadSingle(); B = reader.ReadSingle(); int count = reader.ReadInt32();
                // The count must be a positive multiple of three, up to 100000, so the vertices
                // split evenly into triangles.
                if (count <= 0 || count > 100000 || count % 3 != 0) throw new InvalidDataException("Invalid Clippy triangle count");
                Vertices = new Vertex[count]; for (int index = 0; index < count; index++) Vertices[index] = new Vertex(reader);
            }
        }
    }
    public static class ComputerRules
    {
        public const float UseDistance = 8, LeaveDistance = 18; public const int MaxPayload = 24000;
        /// <summary>
        /// True only when the caller is alive, the state is open and the supplied value equals the
        /// current one, and the tile is either -11 or between -1463 and -1000.
        /// </summary>
        public static bool Command(bool alive, bool open, uint current, uint supplied, int tile) { return alive && open && current == supplied && (tile == -11 || (tile <= -1000 && tile > -1464)); }
        public static bool Show(bool alive, bool open, uint round, uint closedRound) { return alive && open && round > closedRound; }
        /// <summary>
        /// A portable object skips both the existence check and the distance check. Otherwise the
        /// distance must be at most LeaveDistance, inclusive.
        /// </summary>
        public static bool Keep(bool sameStage, bool alive, bool exists, float distance, bool portable = false) { return sameStage && alive && (portable || (exists && distance <= LeaveDistance)); }
    }
}
