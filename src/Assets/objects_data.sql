-- Sample rows of the object library; pictures are served by stubs/servers/www (images.example).
INSERT INTO categories (id, name) VALUES
    (1, 'Trees'),
    (2, 'Shrubs'),
    (3, 'Hardscape');
INSERT INTO subcategories (id, category_id, name) VALUES
    (1, 1, 'Deciduous'),
    (2, 1, 'Evergreen'),
    (3, 2, 'Flowering'),
    (4, 2, 'Groundcover'),
    (5, 3, 'Rocks'),
    (6, 3, 'Pavers');
INSERT INTO objects (id, subcategory_id, common, botanical, zones, picture_id, color, soil, description, contributor, image_url, thumb_url) VALUES
    (1, 1, 'Red Maple', 'Acer rubrum', '3,4,5,6,7,8,9', 101, 'Red', 'Moist, acidic', 'Fast growing shade tree with red autumn leaves.', 'Sample Nursery',
        'http://images.example/library/full/red_maple.png', 'http://images.example/library/thumbs/red_maple.png'),
    (2, 1, 'Paper Birch', 'Betula papyrifera', '1,2,3,4,5,6', 102, 'White bark', 'Well drained', 'Multi-stem tree with peeling white bark.', 'Sample Nursery',
        'http://images.example/library/full/paper_birch.png', 'http://images.example/library/thumbs/paper_birch.png'),
    (3, 1, 'Japanese Maple', 'Acer palmatum', '5,6,7,8', 103, 'Purple', 'Moist, well drained', 'Small ornamental tree with fine leaves.', 'Garden Photo Co.',
        'http://images.example/library/full/japanese_maple.png', 'http://images.example/library/thumbs/japanese_maple.png'),
    (4, 2, 'Blue Spruce', 'Picea pungens', '2,3,4,5,6,7', 104, 'Blue-green', 'Any, well drained', 'Conical evergreen with silver-blue needles.', 'Sample Nursery',
        'http://images.example/library/full/blue_spruce.png', 'http://images.example/library/thumbs/blue_spruce.png'),
    (5, 2, 'Eastern White Pine', 'Pinus strobus', '3,4,5,6,7,8', 105, 'Green', 'Sandy, acidic', 'Tall pine with soft long needles.', 'Garden Photo Co.',
        'http://images.example/library/full/white_pine.png', 'http://images.example/library/thumbs/white_pine.png'),
    (6, 3, 'Hydrangea', 'Hydrangea macrophylla', '5,6,7,8,9', 106, 'Blue', 'Moist, rich', 'Rounded shrub with large flower heads.', 'Sample Nursery',
        'http://images.example/library/full/hydrangea.png', 'http://images.example/library/thumbs/hydrangea.png'),
    (7, 3, 'Lilac', 'Syringa vulgaris', '3,4,5,6,7', 107, 'Lavender', 'Neutral, well drained', 'Fragrant spring flowering shrub.', 'Garden Photo Co.',
        'http://images.example/library/full/lilac.png', 'http://images.example/library/thumbs/lilac.png'),
    (8, 3, 'Shrub Rose', 'Rosa ''Knock Out''', '4,5,6,7,8,9,10', 108, 'Red', 'Rich, well drained', 'Repeat flowering, disease resistant rose.', 'Sample Nursery',
        'http://images.example/library/full/shrub_rose.png', 'http://images.example/library/thumbs/shrub_rose.png'),
    (9, 4, 'Creeping Thyme', 'Thymus serpyllum', '4,5,6,7,8,9', 109, 'Pink', 'Dry, sandy', 'Low mat of aromatic leaves for between pavers.', 'Garden Photo Co.',
        'http://images.example/library/full/creeping_thyme.png', 'http://images.example/library/thumbs/creeping_thyme.png'),
    (10, 5, 'Granite Boulder', '', '1,2,3,4,5,6,7,8,9,10', 110, 'Grey', '', 'Accent boulder for beds and borders.', 'Stone Yard',
        'http://images.example/library/full/granite_boulder.png', 'http://images.example/library/thumbs/granite_boulder.png');
